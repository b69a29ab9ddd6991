/*
 * Collection of livestock stage selections that carries two validation strings. Each string raises
 * a property change only when its value actually changes under ordinal comparison.
 */
namespace Bestmix.Domain.Blobs.Customer
{
  using Norrorel.Framework.Blobs;

  public class LivestockStageSelectionValueCollection : BlobValueCollection<LivestockStageSelectionValue>
  {
    private string validationPriorityRequired;
    private string validationPriorityUnique;

    public string ValidationPriorityRequired
    {
      get
      {
        return validationPriorityRequired;
      }

      set
      {
        // string.Equals treats two nulls as equal, so reassigning null raises nothing.
        if (string.Equals(validationPriorityRequired, value))
        {
          return;
        }

        validationPriorityRequired = value;
        OnPropertyChanged("ValidationPriorityRequired");
      }
    }

    public string ValidationPriorityUnique
    {
      get
      {
        return validationPriorityUnique;
      }

      set
      {
        if (string.Equals(validationPriorityUnique, value))
        {
          return;
        }

        validationPriorityUnique = value;
        OnPropertyChanged("ValidationPriorityUnique");
      }
    }
  }
}
