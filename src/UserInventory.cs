using UnityEngine;
using System.Collections.Generic;
using Product = Norveren.Cloud.Shop.Product;

/// <summary>
/// <b> Class <i>UserInventory </i> </b>
/// Инициализирует UI инвентаря игрока 
/// </summary>
public class UserInventory : Norveren.SceneComponent
{
    private const string MAGIC_PRODUCT = "magic";
    private const int ITEM_NAME = 1;
    private const int ITEM_COUNT = 4;
    private const int ITEM_ICON = 2;
    private const int ITEM_DESCRIPTION = 3;

    public const string PREFAB_PATH_USER_INVENTORY_ITEM = "Prefabs/InventoryItem";

    private UserStorageComponent _userStorage;

    // Предметы покупаемые в магазине
    private List<Product> things;

    // панель с плавающим списком
    public GameObject dragablePanel;

    private bool _isAlreadeCreatedPrefabs = false;

    public override void OnStart()
    {
        Debug.Log("UserInventory:CreateInventory");
        _userStorage = UserStorageComponent.GetInstance();
        _userStorage.AddListener("on_synchronize_storage", _OnSynchronizeStorage);
        _Refresh();
    }

    private void _OnSynchronizeStorage(Norveren.Event.GameEvent evt)
    {
        _Refresh();
    }

    // The storage outlives the scene: a list left behind must not be rebuilt.
    void OnDestroy()
    {
        if (_userStorage != null)
        {
            _userStorage.RemoveListener("on_synchronize_storage", _OnSynchronizeStorage);
        }
    }

    private void _Refresh()
    {
        // The list is rebuilt on every storage synchronization event.
        things = new List<Product>();
        things = _userStorage.GetAllProducts();
        _BuildListThings();
    }

    private void _BuildListThings()
    {
        if(_isAlreadeCreatedPrefabs)
        {
            // Old items are destroyed immediately so that the grid repositions only the new ones.
            _DestroyOldListPrefabs ();
        }

        foreach (Product product in things)
        {
            // Only products whose id contains "magic" are listed.
            if (!product.obj.Contains(MAGIC_PRODUCT))
            {
                continue;
            }

            GameObject itemPrefab = _InstantiateItemPrefab();
            _InitializeElements(itemPrefab, product);
        }

        _isAlreadeCreatedPrefabs = true;
        dragablePanel.GetComponent<UIGrid>().repositionNow = true;
    }

    private void _DestroyOldListPrefabs()
    {
        UIDragPanelContents[] oldPrefabs = dragablePanel.GetComponentsInChildren<UIDragPanelContents>(true);

        foreach(UIDragPanelContents prefab in oldPrefabs)
        {
            DestroyImmediate (prefab.gameObject);
        }
    }

    /// <summary>
    /// Инстанцирует префаб итема инвентаря магов
    /// </summary>
    /// <returns></returns>
    private GameObject _InstantiateItemPrefab()
    {
        GameObject item = (GameObject)Instantiate(Resources.Load(PREFAB_PATH_USER_INVENTORY_ITEM));
        item.transform.parent = dragablePanel.transform;
        return item;
    }

    /// <summary>
    /// Инициализирует визуальные элементы UI- префаба магов
    /// </summary>
    /// <param name="itemPrefab"> Префаб </param>
    /// <param name="product"> Магический продукт </param>
    private void _InitializeElements(GameObject itemPrefab, Product product)
    {
        // The id is split on '_' and its second part is taken as the name; an id without '_'
        // throws IndexOutOfRangeException.
        string fullName = product.obj.Split('_')[ITEM_NAME];
		string name = fullName;
		/// фикс для иконки и названия молнии, молния без fix в игре - flash но в облоке хранится lightning
		if (fullName == "flash") 
		{
			name = "lightning";
		}

        // The child indexes must match the InventoryItem prefab's child order.
        UILabel descriptionText = itemPrefab.transform.GetChild(ITEM_DESCRIPTION).gameObject.GetComponent<UILabel>();
        descriptionText.text = product.description;

        UILabel countItemText = itemPrefab.transform.GetChild(ITEM_COUNT).gameObject.GetComponent<UILabel>();
        countItemText.text = "x" + product.count.ToString();

        UISprite itemIcon = itemPrefab.transform.GetChild(ITEM_ICON).gameObject.GetComponent<UISprite>();
        // The icon uses the id's own name, while the label may show the replaced name.
        itemIcon.spriteName = fullName + "_icon";

        UILabel nameText = itemPrefab.transform.GetChild(ITEM_NAME).gameObject.GetComponent<UILabel>();
        nameText.text = name;
    }
}
