/*
 * Represents one grid cell, holding the unit or boss standing on it and switching child sprites
 * for its background, blocked, shadowed, item, star and highlight states. Assigning a unit to a
 * starred cell calls FlyStarToGrid, which uses the star object that SetStarred(true) created, so
 * SetStarred must run first. Press-down events go to the parent grid's OnCellPress. Start records
 * the z of the "SpriteBlocked1" child so SetBlocked can offset blocked sprites by row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class Cell : MonoBehaviour
{
    /// <summary>
    /// Distance to the left of the cell at which the star object is spawned.
    /// </summary>
    private const float RADIUS_ROTATE_FLYING_STAR = 0.1f;
    /// <summary>
    /// Scale factor for the star sprite when it leaves the cell, halving it.
    /// </summary>
    private const float COEF_SCALE_FLYING_STAR = 0.5f;
    /// <summary>
    /// Z step per row applied to the chosen blocked sprite.
    /// </summary>
    private const float DEFAUL_OFFSET_BLOCKED_SPRITE = 0.01f;

    [SerializeField] private List<UISprite> _blockedSprites;
    [SerializeField] private UISprite _backgroundDark;  
    [SerializeField] private UISprite _backgroundLight;
    public GameObject highlightSprite;
    public Vector2 coordinates;
    
    private Unit _unit;
    private Grid _parentGrid;
    private BossComponent _boss;
    private bool _isBlocked;
    private bool isSelected;
    private int _countCellHighlight;
    private bool _hasItem;
    private string _nameItem;
    private bool _isStarred;
    private GameObject _starGameObject;
    private Star _star;

    /// <summary>
    /// Fallback z used when "SpriteBlocked1" is absent or SetBlocked runs before Start.
    /// </summary>
    private float _startZPositionOfSpriteBlocked = 14;
    
    public Unit unit
    {
        get { return _unit; }
        set
        {
            // Any assignment, null included, sends the star flying while the cell is starred; the
            // flight clears the flag, so it happens once per SetStarred(true).
            _unit = value;
            if (IsStarred())
            {
                FlyStarToGrid();
            }
        }
    }
    
    public void SetBoss(BossComponent boss)
    {
        _boss = boss;
    }

    public void SetStarred(bool state,StarGrid starGrid)
    {
        _isStarred = state;
        transform.FindChild("Star").gameObject.SetActive(state);
        // With state false the star object is not created and any earlier one is kept.
        if(!_isStarred) return;
        _starGameObject = (GameObject) Instantiate(Resources.Load("Prefabs/StarOnUnit"));
        _star = _starGameObject.GetComponent<Star>();
        _starGameObject.transform.parent = gameObject.transform;
        _starGameObject.transform.position = gameObject.transform.position +Vector3.left*RADIUS_ROTATE_FLYING_STAR;
        _star.SetStarGrid(starGrid);
    }

    public void FlyStarToGrid()
    {
        transform.FindChild("Star").gameObject.SetActive(false);
        var starSprite = transform.FindChild("StarSprite");
        // Without a "StarSprite" child the cell stays starred, so the next unit assignment tries
        // again.
        if (starSprite == null) return;
        // Needs the star object from SetStarred; the sprite is moved under it at half scale.
        starSprite.parent = _starGameObject.transform;
        starSprite.localScale *= COEF_SCALE_FLYING_STAR;
        _star.sprite = _starGameObject.transform.GetChild(0).GetComponent<UISprite>();
        _star.transform.parent = null;
        _star.transform.gameObject.name = "StarOnCell";
        // Deactivating then reactivating the first child runs its OnDisable and OnEnable again.
        _star.transform.gameObject.transform.GetChild(0).gameObject.SetActive(false);
        _star.transform.gameObject.transform.GetChild(0).gameObject.SetActive(true);
        _star.FlyToStarsPanel();
        _isStarred = false;
    }

    public bool IsStarred()
    {
        return _isStarred;
    }

    public BossComponent GetBoss()
    {
        return _boss;
    }

    /// <summary>
    /// A unit takes priority over a boss; null when the cell holds neither.
    /// </summary>
    public UnitBase GetUnitBase()
    {
        if (HasUnit())
        {
            return unit;
        }
        if (HasBoss())
        {
            return _boss;
        }
        return null;
    }

    public bool HasBoss()
    {
        return _boss != null;
    }

    public Grid parentGrid
    {
        get { return _parentGrid; }
        set { _parentGrid = value; }
    }

    /// <summary>
    /// Only press-down is forwarded; the release is ignored.
    /// </summary>
    public void OnPress(bool isDown)
    {
        if (isDown)
            parentGrid.OnCellPress(this);
    }

    void Start()
    {
        Transform spriteBlocked1 = transform.FindChild("SpriteBlocked1");
        if (_IsExist(spriteBlocked1))
        {
            _startZPositionOfSpriteBlocked = spriteBlocked1.localPosition.z;
        }
        // Replaces any highlightSprite value set in the inspector.
        highlightSprite = gameObject.gameObject.transform.FindChild("Spritehighlight").gameObject;
    }

    public bool HasUnit()
    {
        return unit != null;
    }

    

    private bool _IsExist(Object obj)
    {
        return obj != null;
    }

    public void EnableSelectionArea()
    {
        if (HasUnit())
            unit.EnableSelectionAura();
    }

    public void DisableSelectionArea()
    {
        if (HasUnit())
            unit.DisableSelectionAura();

    }

    public void SetDark()
    {
        _backgroundDark.gameObject.SetActive(true);
        _backgroundLight.gameObject.SetActive(false);
    }

    public void SetLight()
    {
        _backgroundDark.gameObject.SetActive(false);
        _backgroundLight.gameObject.SetActive(true);
    }

    public void SetBlocked(bool state)
    {
        if (state)
        {
            _isBlocked = true;
            // The int overload excludes the upper bound, so the index is in [0, Count).
            int randomIndex = UnityEngine.Random.Range(0, _blockedSprites.Count);
            UISprite spriteBlocked = _blockedSprites[randomIndex];
            spriteBlocked.gameObject.SetActive(true);
            // Rows with larger y sit nearer the camera: start z 14 and y 3 give 14 - 3 * 0.01 =
            // 13.97.
            var zPosition = _startZPositionOfSpriteBlocked -coordinates.y*DEFAUL_OFFSET_BLOCKED_SPRITE;
            spriteBlocked.transform.localPosition = new Vector3(spriteBlocked.transform.localPosition.x,
                spriteBlocked.transform.localPosition.y,
                zPosition);
        }
        else
        {
            _isBlocked = false;
            // Hides every blocked sprite, whichever one was chosen.
            foreach (UISprite spriteBlocked in _blockedSprites)
                spriteBlocked.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Marks the cell blocked with no visible sprite; SetBlocked(false) clears it.
    /// </summary>
    public void SetBlockedWithoutBlockedSprite()
    {
        _isBlocked = true;
    }

    public void MakeCellShadowed()
    {
        if (_IsShadowSpriteNonExist())
        {
            return;
        }
        gameObject.transform.FindChild("SpriteShadowed").gameObject.SetActive(true);
    }

    public void DisableCellShadowed()
    {
        if (_IsShadowSpriteNonExist())
        {
            return;
        }
        gameObject.transform.FindChild("SpriteShadowed").gameObject.SetActive(false);
    }

    private bool _IsShadowSpriteNonExist()
    {
        return gameObject.transform.FindChild("SpriteShadowed") == null;
    }

    public void EnableItem(string nameItem, int delay=0)
    {
        // The first item stays until DisableItem; the name must match a child object.
        if(HasItem()) return;
        _nameItem = nameItem;
        _hasItem = true;
        gameObject.transform.FindChild(nameItem).gameObject.SetActive(true);
    }

    public void DisableItem()
    {
        if (HasItem())
        {
            _hasItem = false;
            // The stored name is kept but ignored until another EnableItem.
            gameObject.transform.FindChild(_nameItem).gameObject.SetActive(false);
        }
    }

    public bool IsBlocked()
    {
        return _isBlocked;
    }

    public bool HasItem()
    {
        return _hasItem;
    }

    public void SetHighlight(bool isHighlight)
    {
        highlightSprite.SetActive(isHighlight);
    }
}
