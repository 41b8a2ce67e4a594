/*
 * Describes a store product: its price as a currency key/value pair, what it grants, its purchase
 * type and its category. It offers typed enum views over the raw int ids and sorts by Id.
 */
using System;
using UnityEngine;

namespace DraroZo.Avatar
{
	public class ProductConfigData : BaseConfigData, IComparable<ProductConfigData>
	{
		public bool Available;
		public int CategoryId;
		public string Name;
		public string IconPath;
		public int PurchaseTypeId;
		public string IAPProductId;
		public KeyValueTuple Currency;
		public bool IsConsumable;
		public int ProductTypeId;
		public KeyValueTuple Product;

		public override string InternalName					{ get { return string.Empty; } }	// Won't be referenced by anything

		public ProductCategoryIdentifier Category			{ get { return (ProductCategoryIdentifier)CategoryId; } }

		public PurchaseTypeIdentifier PurchaseType			{ get { return (PurchaseTypeIdentifier)PurchaseTypeId; } }

		public ProductTypeIdentifier ProductType			{ get { return (ProductTypeIdentifier)ProductTypeId; } }

		/// <summary>
		/// Returns 1 for null, so null entries sort before every product.
		/// </summary>
		public int CompareTo(ProductConfigData other)
		{
			if (other == null)
			{
				return 1;
			}

			return Id.CompareTo(other.Id);
		}
	}
}
