/*
 * Product identity whose Amount is read from a crystal shop item held in Data, or 0 for any other
 * data.
 */
using UnityEngine;

public class MagicPetalsProductIdentity : ProductsManager.ProductIdentity
{
	public int Amount
	{
		get
		{
			if (Data is CrystalShopModel.Item)
			{
				return (Data as CrystalShopModel.Item).amount;
			}
			return 0;
		}
	}

    public MagicPetalsProductIdentity(string sku, string id, object data) : base(sku, id, true, data)
	{
		// A negative item amount drops the data, so Amount then reads 0.
		if (Amount < 0)
		{
			Data = null;
		}
	}
}
