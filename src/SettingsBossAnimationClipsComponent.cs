/*
 * Pairs each attack clip name with the number at the same position in
 * numberClipForDispatchEventAttack. GetAttackAnimationsClip calls Shuffle on the names and returns
 * the first one together with its paired number.
 */
using System.Collections.Generic;
using Norveren;

public class SettingsBossAnimationClipsComponent : SceneComponent
{
    public List<string> idleAnimationClipsName;
    public List<string> attackAnimationClipName;
    public string appearAnimationClipName;
    public string disappearAnimationClipName;

    public List<uint> numberClipForDispatchEventAttack;
    private Dictionary<string,uint> _attackClips = new Dictionary<string, uint>();

    private void Awake()
    {
        _Initialize();
    }

    /// <summary>
    /// Duplicate clip names make Dictionary.Add throw, so each attack name must be unique.
    /// </summary>
    private void _Initialize()
    {
        List<uint>.Enumerator enumView = numberClipForDispatchEventAttack.GetEnumerator();
        foreach (string name in attackAnimationClipName)
        {
            enumView.MoveNext();
            _attackClips.Add(name,enumView.Current);
        }
    }

    public KeyValuePair<string, uint> GetAttackAnimationsClip()
    {         
        attackAnimationClipName.Shuffle();
        string name = attackAnimationClipName[0];
        uint id = _attackClips[name];
        return new KeyValuePair<string, uint>(name,id);
    }

}
