/*
 * Holds one row of a price comparison: a price list with its price and a product price, plus
 * derived difference values. Difference and DifferencePercentage store nothing and are computed on
 * each read. Changing either price therefore also raises change notices for those two properties.
 */
using System.ComponentModel;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class PriceComparisonProductRow : INotifyPropertyChanged
{
	private ListIngredientPricelist? _pricelist;
	private double? _price;
	private double? _productPrice;

	public event PropertyChangedEventHandler? PropertyChanged;

	public ListIngredientPricelist? Pricelist
	{
		get => _pricelist;
		set
		{
			if (Equals(_pricelist, value)) return;
			_pricelist = value;
			OnPropertyChanged(nameof(Pricelist));
		}
	}

	public double? Price
	{
		get => _price;
		set
		{
			if (Equals(_price, value)) return;
			_price = value;
			OnPropertyChanged(nameof(Difference));
			OnPropertyChanged(nameof(DifferencePercentage));
			OnPropertyChanged(nameof(Price));
		}
	}

	public double? ProductPrice
	{
		get => _productPrice;
		set
		{
			if (Equals(_productPrice, value)) return;
			_productPrice = value;
			OnPropertyChanged(nameof(Difference));
			OnPropertyChanged(nameof(DifferencePercentage));
			OnPropertyChanged(nameof(ProductPrice));
		}
	}

	/// <summary>
	/// Missing prices count as 0, so ProductPrice 12 with Price null gives 12.
	/// </summary>
	public double? Difference => ProductPrice.GetValueOrDefault() - Price.GetValueOrDefault();

	/// <summary>
	/// Price 10 and ProductPrice 12 give Difference 2 and 20 percent. A zero Price yields null
	/// instead of dividing, and a null Price also ends in null.
	/// </summary>
	public double? DifferencePercentage => Price.EqualsWithinTolerance(0) ? null : Difference / Price * 100;

	protected void OnPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
