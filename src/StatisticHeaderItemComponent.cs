using UnityEngine;

/// <summary>
/// Компонент хедер элемента
/// </summary>
public class StatisticHeaderItemComponent : Norveren.SceneComponent
{
    /// <summary>
    /// Must match the key that StatisticComponent builds when merging win and lose.
    /// </summary>
    private const string WIN_LOSE_PANEL_NAME = "win_cnt/lose_cnt";
    private const int SCALE_WIN_LOCE_SPRITE_X = 100;
    // Спрайт хедера
    public UISprite sprite;
    // Текст хедера
    public UILabel label;
    private ParcerStatisticData _parcerStatisticData;

    private void Awake()
    {
        _parcerStatisticData = new ParcerStatisticData();
    }

    /// <summary>
    /// метод вызывает метод OnClickHeaderButton у страницы 
    /// <see cref="StatisticComponent.OnClickHeaderButton(string)"/>
    /// </summary>
	private void OnClick()
    {
        // The game object name holds the panel key, so renaming the button changes which tab it
        // opens.
        GetComponentInParent<StatisticComponent>().OnClickHeaderButton(gameObject.name);
    }

    /// <summary>
    /// Метод для форматирования текста в хедере
    /// <param name="text"></param>
    /// </summary>
    public void SetLabel(string text)
    {
        label.text = _parcerStatisticData.ParceHeaderStatistic(text);
    }

    public void SetSprite(string watchedObject)
    {
        // The sprite is changed only when the atlas has a sprite with this exact name; otherwise
        // the prefab's sprite stays.
        if (sprite.atlas.GetListOfSprites().Contains(watchedObject))
        {
            _CorrectScaleSprite(watchedObject);
            sprite.spriteName = watchedObject;
        }
    }

    private void _CorrectScaleSprite(string watchedObj)
    {
        if (watchedObj.Equals(WIN_LOSE_PANEL_NAME))
        {
            var scale = sprite.transform.localScale;
            scale.x = SCALE_WIN_LOCE_SPRITE_X;
            sprite.transform.localScale = scale;
        }
    }
}
