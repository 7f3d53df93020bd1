using System;
using System.Collections.Generic;
using UnityEngine;
using Product = Norveren.Cloud.Shop.Product;

namespace Norveren.Cloud.User
{
	/// <summary>
	/// The user's products in the cloud: a count for each product name ("money", "magic_fireball",
	/// "win_cnt", ...). Add increases counts, Update sets them; both create a product that is not
	/// there yet. Every request carries the user's id in the path and its token in the form.
	/// </summary>
	public class Storage
	{
		private User _user;

		public Storage(User user)
		{
			_user = user;
		}

		/// <summary>
		/// The callback gets a List of Product, or null on an error or when the user has no
		/// products yet.
		/// </summary>
		public void GetAllProducts(ApiClient.HandlerPostReceive OnGetAllProducts)
		{
			Dictionary<string, object> fieldsForm = _CreateForm();

			App.Api(_GetUrl(string.Empty), fieldsForm, _OnReceiveProducts, OnGetAllProducts);
		}

		/// <summary>
		/// The callback gets the Product, or null on an error (also when there is no such product).
		/// </summary>
		public void Get(string productObj, ApiClient.HandlerPostReceive OnGet)
		{
			Dictionary<string, object> fieldsForm = _CreateForm();
			fieldsForm.Add("object", productObj);

			App.Api(_GetUrl("get/"), fieldsForm, _OnReceiveProduct, OnGet);
		}

		/// <summary>
		/// Adds each product's count to the stored one. The callback gets the stored products, or
		/// null on an error.
		/// </summary>
		public void Add(List<Product> products, ApiClient.HandlerPostReceive OnAdd)
		{
			Dictionary<string, object> fieldsForm = _CreateForm();
			fieldsForm.Add("values", _GetValues(products));

			App.Api(_GetUrl("bulk/add/"), fieldsForm, _OnReceiveProducts, OnAdd);
		}

		/// <summary>
		/// Adds count to the stored count of one product. The callback gets the stored Product, or
		/// null on an error.
		/// </summary>
		public void Add(string productObj, int count, ApiClient.HandlerPostReceive OnAdd)
		{
			Dictionary<string, object> fieldsForm = _CreateForm();
			fieldsForm.Add("object", productObj);
			fieldsForm.Add("count", count);

			App.Api(_GetUrl("add/"), fieldsForm, _OnReceiveProduct, OnAdd);
		}

		/// <summary>
		/// Sets the stored count of each product to its count. The callback gets the stored
		/// products, or null on an error.
		/// </summary>
		public void Update(List<Product> products, ApiClient.HandlerPostReceive OnUpdate)
		{
			Dictionary<string, object> fieldsForm = _CreateForm();
			fieldsForm.Add("values", _GetValues(products));

			App.Api(_GetUrl("bulk/update/"), fieldsForm, _OnReceiveProducts, OnUpdate);
		}

		/// <summary>
		/// Sets the stored count of one product. The callback gets the stored Product, or null on
		/// an error.
		/// </summary>
		public void Update(string productObj, int count, ApiClient.HandlerPostReceive OnUpdate)
		{
			Dictionary<string, object> fieldsForm = _CreateForm();
			fieldsForm.Add("object", productObj);
			fieldsForm.Add("count", count);

			App.Api(_GetUrl("update/"), fieldsForm, _OnReceiveProduct, OnUpdate);
		}

		private string _GetUrl(string action)
		{
			return "https://api.cloud.example/user/" + _user.GetId() + "/storage/" + action;
		}

		private Dictionary<string, object> _CreateForm()
		{
			Dictionary<string, object> fieldsForm = new Dictionary<string, object>();
			fieldsForm.Add("token", _user.GetToken());
			return fieldsForm;
		}

		/// <summary>
		/// Product name to count; a name given twice keeps its last count.
		/// </summary>
		private Dictionary<string, object> _GetValues(List<Product> products)
		{
			Dictionary<string, object> values = new Dictionary<string, object>();

			foreach (Product product in products)
			{
				values[product.obj] = product.count;
			}

			return values;
		}

		/// <summary>
		/// A successful response holds "items", a list of products.
		/// </summary>
		private void _OnReceiveProducts(Dictionary<string, object> result, ApiClient.HandlerPostReceive OnPostReceive)
		{
			if (_IsError(result))
			{
				OnPostReceive(null);
				return;
			}

			List<Product> products = new List<Product>();

			foreach (object item in (List<object>)result["items"])
			{
				products.Add(_CreateProduct((Dictionary<string, object>)item));
			}

			if (products.Count == 0)
			{
				OnPostReceive(null);
				return;
			}

			OnPostReceive(products);
		}

		/// <summary>
		/// A successful response holds "item", one product.
		/// </summary>
		private void _OnReceiveProduct(Dictionary<string, object> result, ApiClient.HandlerPostReceive OnPostReceive)
		{
			if (_IsError(result))
			{
				OnPostReceive(null);
				return;
			}

			OnPostReceive(_CreateProduct((Dictionary<string, object>)result["item"]));
		}

		private bool _IsError(Dictionary<string, object> result)
		{
			string error = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

			if (error != string.Empty)
			{
				Debug.Log("Storage [" + error + "]");
				return true;
			}

			return false;
		}

		/// <summary>
		/// Reads "id", "id_user", "object" and "count" of a stored product.
		/// </summary>
		private Product _CreateProduct(Dictionary<string, object> item)
		{
			Product product = new Product();

			product.id = item["id"].ToString();
			product.idUser = item["id_user"].ToString();
			product.obj = item["object"].ToString();
			product.count = Convert.ToInt32(item["count"]);

			return product;
		}
	}
}
