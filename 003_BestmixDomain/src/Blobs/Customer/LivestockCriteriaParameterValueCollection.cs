/*
 * Collection of livestock criteria entries that can be filtered down to its non-empty entries and
 * that carries two validation strings with change notification.
 */
namespace Bestmix.Domain.Blobs.Customer
{
  using Norrorel.Framework.Blobs;
  using System.Linq;

  public class LivestockCriteriaParameterValueCollection : BlobValueCollection<LivestockCriteriaParameterValue>
  {
    private string validationPriorityRequired;
    private string validationPriorityUnique;

    public LivestockCriteriaParameterValueCollection()
    {
    }

    public LivestockCriteriaParameterValueCollection(System.Collections.Generic.IEnumerable<LivestockCriteriaParameterValue> values)
    {
      AddRange(values);
    }

    public override BlobValueCollection<LivestockCriteriaParameterValue> WithoutEmpty()
    {
      // Keeps entries that have at least a minimum, a maximum or a priority. Visual bounds and
      // colours alone do not count, so an entry with only VisualMinimum 5 is dropped. The result
      // is a new collection whose validation strings are left unset.
      return new LivestockCriteriaParameterValueCollection(
        this.Where(c => c.Minimum != null || c.Maximum != null || c.Priority != null));
    }

    public string ValidationPriorityRequired
    {
      get
      {
        return validationPriorityRequired;
      }

      set
      {
        // Equal strings under ordinal comparison, or two nulls, skip the notification.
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
