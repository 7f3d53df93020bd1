/*
 * Keeps a local list of item counts such as money, spells and game statistics, saved as one line
 * of JSON in a text file whose name comes from a storage id, and mirrors that list to a cloud
 * Storage once a user is supplied. GetInstance creates the hosting GameObject, and Awake then
 * picks the id, loads the file or seeds default items, and subscribes to game-finished events.
 * Refresh creates the Storage and calls Synchronize, which either replaces the local list with the
 * cloud one or uploads fresh defaults. Before Refresh, every change stays local and the cloud
 * calls are skipped.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Norveren;
using Norveren.Event;
using Norveren.Cloud.User;
using Product = Norveren.Cloud.Shop.Product;

public class UserStorageComponent : SceneComponent
{
	
	public const string EVENT_ON_SYNCHRONIZE_STORAGE = "on_synchronize_storage";
	public const string EVENT_ON_UPDATE_MONEY = "on_update_money";
	public const string EVENT_ON_SYNCHRONIZE_ITEM = "on_synchronize_item";
	public const string EVENT_ON_UPDATE_ITEM = "on_update_item";
	public const string EVENT_ON_UPDATE_ALL_ITEMS = "on_update_items";
	public const string EVENT_ON_UPDATE_CONCRETE_ITEMS = "on_update_concrete_items";

	/// <summary>
	/// Assigned only by GetInstance; Awake does not set it.
	/// </summary>
	private static UserStorageComponent _instance;

	private User _cloudUser;
	/// <summary>
	/// Null until _OnRefreshUser runs, which is why most cloud calls first check
	/// _IsCloudUserStorageExist or compare it with null.
	/// </summary>
	private Storage _storage;
	/// <summary>
	/// Chooses the save file name; changing it makes later reads and writes use a different file.
	/// </summary>
	private string _idStorage;
	private List<Product> products = new List<Product>();

	private JsonTool _jsonTool;

	#region GetInstance()

	private InternetServiceComponent _internetService;
	
	public static UserStorageComponent GetInstance()
	{
		if(_instance != null)
		{
			return _instance;
		}

		GameObject gObject = new GameObject();
		gObject.name = "UserStorageComponent";
		// In Unity, AddComponent runs Awake at once, so loading and seeding finish before
		// _internetService is set on the next lines.
		gObject.AddComponent<UserStorageComponent>();
		Debug.Log("UserStorageComponent::GetInstance [CREATE]");
		_instance = gObject.GetComponent<UserStorageComponent>();
		_instance._internetService = InternetServiceComponent.GetInstance();
		return _instance;
	}

	#endregion
	
	
	public void Refresh(object user)
	{
		Debug.Log("UserStorageComponent::Refresh");
		// The argument must be a User, or this cast throws.
		User cloudUser = (User)user;
		_OnRefreshUser(cloudUser);
	}

	
	private void OnDeviceRegisterer(object obj)
	{
		Debug.Log("UserStorageComponent::OnDeviceRegisterer");
	}

	
	private void OnGet(object obj)
	{
		Debug.Log("UserStorageComponent::OnGet");
	}
	
	
	private void Awake()
	{
		// Keeps the object, and so the loaded list, alive across scene loads.
		DontDestroyOnLoad(gameObject);
		_jsonTool = new JsonTool();

		Game.World world = Game.World.GetInstance();
		world.AddListener("OnPvpGamerFinished",_OnGameFinished);
		world.AddListener("OnSingleGameFinished",_OnGameFinished);
		string dataString;
		
		// A saved cloud user id takes priority over the device id. In either case, a missing file,
		// a read error or an empty first line falls back to the default items.
		if(_HasSavedCloudUserId())
		{
			_idStorage = GetSavedCloudUserId();
			if(_ReadData(out dataString))
			{
				Debug.Log("UserStorageComponent [Read data success]");
				products = _jsonTool.Deserialize(dataString);
			}
			else
			{
				_FirstInitialize ();
				_WriteData();
			}
		}else
		{
			_idStorage = SystemInfo.deviceUniqueIdentifier;

			if(_ReadData(out dataString))
			{
				products = _jsonTool.Deserialize(dataString);
			}
			else
			{
				_FirstInitialize ();
				_WriteData();
			}
		}
	}

	string GetSavedCloudUserId()
	{
		return PlayerPrefs.GetString("CLOUD_USER_ID");
	}

	bool _HasSavedCloudUserId()
	{
		return PlayerPrefs.HasKey("CLOUD_USER_ID");
	}

	/// <summary>
	/// Saves the local list to the file of the current _idStorage.
	/// </summary>
	public void OnApplicationQuit()
	{
		_WriteData();
	}

	public void Synchronize()
	{
		Debug.Log("UserStorageComponent::Synchronize");

		// Needs _storage, so it may only be called after Refresh has created it.
		_storage.GetAllProducts(_OnGetAllProducts);
	}

	void _OnGetAllProducts(object obj)
	{
		// A null response counts as no cloud data: the local list is reset to the defaults,
		// including 1000 money, and uploaded, which replaces any local progress.
		if(!_IsResponseGetAllProductsSuccess(obj))
		{
			Debug.LogError("UserStorageComponent::_OnGetAllProducts [No products]");
			_FirstInitialize();
			_FirstAutorizeStorage();
			return;
		}

		products = new List<Product>();
		// The cloud list replaces the local one in memory only; the file is updated at the next
		// _WriteData, for example on quit.
		products = (List<Product>)obj;

		_DispatchEventUpdateMoney();
		_DispatchEventSynchronizeStorage();
	}

	bool _IsResponseGetAllProductsSuccess(object obj)
	{
		return obj != null;
	}
	
	public void SynchronizeItem(Product product)
	{
		if(!_IsCloudUserStorageExist())
			return;

		_storage.Get(product.obj,_OnSynchronizeItem);
	}
	
	bool _IsCloudUserStorageExist()
	{
		return _storage != null;
	}

	void _OnSynchronizeItem(object obj)
	{
		if(!_IsSynchronizeItemSuccess(obj))
		{
			Debug.Log("UserStorageComponent::_OnSynchronizeItem [ERROR]");
			return;
		}

		Product p = (Product)obj;

		// Assumes the item is already in the local list, since GetProduct returns null otherwise.
		GetProduct(p.obj).count = p.count;

		GameEvent evt = new GameEvent(p);

		string dbgStr = string.Format( "UserStorageComponent::_OnSynchronizeItem[Product = {0}] count = {1}" ,p.obj , GetProduct(p.obj).count);
		
		Debug.Log(dbgStr);
		
		Dispatch(EVENT_ON_SYNCHRONIZE_ITEM,evt);
	}

	bool _IsSynchronizeItemSuccess(object obj)
	{
		return(obj != null);
	}

	#region On
	
	void _OnRefreshUser(object user)
	{
		_cloudUser = (User)user;
		// Switching _idStorage here does not reload the file; later saves use the cloud user's id
		// as the file name.
		_storage = new Storage(_cloudUser);
		_idStorage = _cloudUser.GetId();
		Debug.Log("UserStorage::_OnRefreshUser[CREATE_STORAGE_ID] " + _idStorage);
		Synchronize();
	}

	#endregion

	bool _ReadData(out string dataString)
	{
		try
		{
			// With id "abc" the path is persistentDataPath + "/dataabc.txt". Only the first line
			// is read, so the JSON must fit on one line.
			StreamReader reader = new StreamReader ( Application.persistentDataPath + "/data" + _idStorage + ".txt");
			string line = reader.ReadLine();
			reader.Close();
			Debug.Log("UserStorageComponent::_ReadData [DATA = "  + line + "]");
			dataString = line;
			return (_IsProductsReadSuccess(line));
		}
		catch
		{
			Debug.LogWarning("UserStorageComponent::_ReadData [ERROR READ FILE]");
			dataString = string.Empty;
			return false;
		}
	}
	
	bool _IsProductsReadSuccess(string products)
	{
		return !string.IsNullOrEmpty(products);
	}
	
	void _WriteData()
	{
		string dataString = _jsonTool.Serialize(products);
		
		Debug.Log("UserStorageComponent::_WriteData [DATA = " + dataString + "]");
		
		// The file is overwritten, not appended to. Unlike _ReadData, errors here are not caught.
		StreamWriter wrtier = new StreamWriter(Application.persistentDataPath + "/data" + _idStorage + ".txt");
		wrtier.WriteLine(dataString);
		wrtier.Close();
	}

	void _FirstAutorizeStorage()
	{
		_storage.Add(products,_OnAddProducts);
	}

	void _OnAddProducts(object obj)
	{
		_DispatchEventUpdateMoney();
		_DispatchEventSynchronizeStorage();
	}

	void _DispatchEventSynchronizeStorage()
	{
		Dispatch(EVENT_ON_SYNCHRONIZE_STORAGE, new GameEvent(products));
		// Notifies both this component's listeners and the game world, each with its own event
		// wrapping the same list.
		Game.World.GetInstance().OnSynkhronizeStorage(new GameEvent(products));
	}

	void _DispatchEventUpdateMoney()
	{
		GameEvent gEvent = new GameEvent();
		// Gets 0 when money is missing or its count is not positive.
		gEvent.Target = GetProductCount("money");
		Dispatch(EVENT_ON_UPDATE_MONEY,gEvent);
	}

	void _FirstInitialize()
	{
		// Dictionary.Add throws on a repeated key, so each default name must appear only once.
		Dictionary<string,int> itemsFirstQuantity = new Dictionary<string, int> ();
		
		itemsFirstQuantity.Add("magic_fireball",3);
		itemsFirstQuantity.Add("magic_teleport",3);
		itemsFirstQuantity.Add("magic_flash",3);
		itemsFirstQuantity.Add("magic_freeze",3);
	
		itemsFirstQuantity.Add("money",1000);
		
		itemsFirstQuantity.Add("gold",10);
		
		string idStorage = _idStorage;
		Debug.Log("UserStorageComponent::_FirstInitialize [ID STORAGE = " + _idStorage + "]");
		// Discards any list already in memory; each new item is tagged with the current storage
		// id.
		products = new List<Product>();
		
		foreach(KeyValuePair<string,int> prod in itemsFirstQuantity)
		{
			Product nProd = new Product();
			nProd.obj = prod.Key;
			nProd.count = prod.Value;
			nProd.idUser = idStorage;
			products.Add(nProd);
		}
		
		_WriteData();
		
		Debug.Log("UserStorageComponent::_FirstInitialize [PRODUCTS COUNT = " + products.Count + "]");
	}

	bool _IsInternetEnabled()
	{
		return _internetService.IsInternetEnabled();
	}

	/// <summary>
	/// With null, the whole local list is sent and both money and all-items events follow.
	/// Otherwise only the given list is sent. Nothing happens when offline or before a cloud user
	/// is refreshed. Returns whether the update was sent.
	/// </summary>
	public bool UpdateItems(List<Product> products = null)
	{
		Debug.Log("UserStorageComponent::UpdateItems");

		if(!_IsInternetEnabled())
		{
			return false;
		}

		if(!_IsCloudUserStorageExist())
		{
			return false;
		}

		// The parameter hides the field, so this.products names the full local list.
		if(!_IsProductsExist(products))
		{
			_storage.Update(this.products, _OnUpdateAllItems);
		}
		else
		{
			_storage.Update(products, _OnUpdateConcreteProduct);
		}
		return true;
	}

	bool _IsProductsExist(List<Product> products)
	{
		return products != null;
	}
	
	void _OnUpdateConcreteProduct(object obj)
	{
		Dispatch(EVENT_ON_UPDATE_CONCRETE_ITEMS,new GameEvent());
	}

	void _OnUpdateAllItems(object obj)
	{
		_DispatchEventUpdateMoney();
		Dispatch(EVENT_ON_UPDATE_ALL_ITEMS, new GameEvent());
	}

	public void UpdateItem(Product product)
	{
		if(!_IsInternetEnabled())
		{
			return;
		}

		if(!_IsCloudUserStorageExist())
		{
			return;
		}
		
		// Sends the count held in the local list, not product.count; the argument supplies only
		// the name. A local count of 0 or less is sent as 0.
		int count = GetProductCount(product.obj);
		_storage.Update(product.obj , count ,_OnUpdateItem);
	}

	void _OnUpdateItem(object obj)
	{
		Dispatch(EVENT_ON_UPDATE_ITEM, new GameEvent(obj));
		_DispatchEventUpdateMoney();
	}

	public void WithdrawObject(string productName)
	{
		if(!_IsProductExist(productName))
		{
			throw new System.Exception("WithdrawObject[No such Product]");
		}

		// Nothing stops the count from going below zero; GetProductCount would then report 0, for
		// example 0 becomes -1 and reads as 0. Only the local list changes.
		GetProduct(productName).count--;
	}
	
	bool _IsProductExist(string productName)
	{
		return GetProduct(productName) != null;
	}
	
	public void UpdateMoney()
	{
		Debug.Log("UserStorageComponent::UpdateMoney");
		if(!InternetServiceComponent.GetInstance().IsInternetEnabled())
			return;
		if(!_IsCloudUserStorageExist())
			return;
		// Sends the local money count through UpdateItem.
		UpdateItem(GetProduct("money"));
	}

	/// <summary>
	/// Missing items and counts of 0 or less both give 0, so callers cannot tell them apart.
	/// </summary>
	public int GetProductCount(string productName)
	{
		if(!_IsProductExist(productName))
		{
			return 0;
		}
		
		if(!_IsProductInStock(productName))
		{
			return 0;
		}

		return GetProduct(productName).count;
	}

	bool _IsProductInStock(string productName)
	{
		return GetProduct(productName).count > 0;
	}
	
	public int GetMoneyCount()
	{
		return GetProductCount("money");
	}

	public void AddMoney(int money)
	{
		// When money is missing, a new entry with the amount is added without idUser, and no money
		// event is sent.
		if(!_IsProductExist("money"))
		{
			Product product = new Product();
			product.obj = "money";
			product.count = money;
			products.Add(product);
			return;
		}
	
		GetProduct("money").count += money;
		_DispatchEventUpdateMoney();
	}

	/// <summary>
	/// Sets rather than adds, creating the entry first if needed; no event is dispatched.
	/// </summary>
	void _SetMoney(int money)
	{
		if(!_IsProductExist("money"))
		{
			Product product = new Product();
			product.obj = "money";
			product.count = money;
			products.Add(product);
		}
		
		GetProduct("money").count = money;
	}

	
	public void AddProductCount( Product product , int count)
	{
		// A new item is the caller's own object, with its count replaced, not increased. For
		// example, an unknown item passed with count 4 and count argument 2 is stored with 2.
		if(!_IsProductExist(product.obj))
		{
			product.count = count;
			products.Add(product);
		}
		else
		{
			GetProduct(product.obj).count += count;
		}
		
	}

	public User GetUser()
	{
		if(IsCloudUserExist())
		{
			return _cloudUser;
		}
		Debug.Log("UserStorageComponent::GetUser [NULL]");
		return null;
	}

	public bool IsCloudUserExist()
	{
		return _cloudUser == null ? false : true;
	}

	public List<Product> GetStorage()
	{
		// Returns the live list, so changes made by the caller change the stored data too.
		return products;
	}
	
	public Product GetProduct(string objProduct)
	{
		// Linear search that returns the first item whose name matches.
		foreach(Product product in products)
		{
			if(product.obj.Equals(objProduct))
			{
				return product;
			}
		}

		string dbgStr = string.Format("UserStorageComponent::GetProduct [No product : {0}]",objProduct);

		Debug.Log(dbgStr);

		return null;
	}
	
	void _UpdateWinLoseStatistic(bool isWin)
	{
		Product winProduct = GetProduct("win_cnt");
		Product loseProduct = GetProduct("lose_cnt");
		
		// When both counters exist, only one is increased locally and in the cloud by 1. Otherwise
		// both are created at 0, one is raised to 1, and both full values are sent.
		if(winProduct != null && loseProduct != null)
		{
			if(isWin)
			{
				winProduct.count++;
				if(_storage != null)
					_storage.Add("win_cnt" , 1 , _OnAddCounter);
			}
			else
			{
				loseProduct.count++;
				if(_storage != null)
					_storage.Add("lose_cnt" , 1 , _OnAddCounter);
			}
		}
		else
		{
			Product winProd = new Product();
			winProd.obj = "win_cnt";
			winProd.count = 0;
			winProd.idUser = _idStorage;
			products.Add(winProd);
			
			Product loseProd = new Product();
			loseProd.obj = "lose_cnt";
			loseProd.count = 0;
			loseProd.idUser = _idStorage;
			products.Add(loseProd);
			
			if(isWin)
				winProd.count++;
			else
				loseProd.count ++;
			
			if(_storage == null)
				return;

			_storage.Add("win_cnt" , winProd.count , _OnAddCounter);
			_storage.Add("lose_cnt" , loseProd.count , _OnAddCounter);
		}
	}

	/// <summary>
	/// Responses to counter updates are ignored.
	/// </summary>
	void _OnAddCounter(object obj)
	{
	}

	public void UpdateMaximumLevelStatistic(bool isIronChapter , int maxLevel)
	{
		Product productIronLevel = GetProduct("iron_max_level");
		Product productPapirusLevel = GetProduct("papirus_max_level");
		
		// The stored value is replaced by maxLevel without comparing it with the current value, so
		// a lower level overwrites a higher one.
		if(productIronLevel != null && productPapirusLevel != null)
		{
			if(isIronChapter)
			{
				productIronLevel.count = maxLevel;
				if(_storage != null)
					_storage.Update("iron_max_level" , maxLevel , _OnAddCounter);
				
			}
			else
			{
				productPapirusLevel.count = maxLevel;
				if(_storage != null)
					_storage.Update("papirus_max_level" , maxLevel , _OnAddCounter);
			}
		}
		else
		{
			// Missing entries start at 1, and only the chosen chapter takes maxLevel. For example,
			// iron with 5 gives iron 5 and papirus 1.
			Product productIron = new Product();
			productIron.obj = "iron_max_level";
			productIron.count = 1;
			productIron.idUser = _idStorage;
			products.Add(productIron);
			
			Product productPapirus = new Product();
			productPapirus.obj = "papirus_max_level";
			productPapirus.count = 1;
			productPapirus.idUser = _idStorage;
			products.Add(productPapirus);
			
			if(isIronChapter)
				productIron.count = maxLevel;
			else
				productPapirus.count = maxLevel;
			
			if(_storage == null)
				return;

			_storage.Add("iron_max_level" , productIron.count , _OnAddCounter);
			_storage.Add("papirus_max_level" , productPapirus.count , _OnAddCounter);
		}
	}

	public bool AddProduct(Product product)
	{
		// No duplicate check; a repeated name is added again, and GetProduct keeps returning the
		// earlier entry.
		products.Add(product);
		return true;
		
	}
	
	
	public List<Product> GetAllProducts()
	{
		return products;
	}

	void _OnGameFinished(GameEvent evt)
	{
		// Target must hold a bool for both events subscribed in Awake, or the cast throws.
		bool isWin = (bool)evt.Target;
		_UpdateWinLoseStatistic(isWin);
	}
}
