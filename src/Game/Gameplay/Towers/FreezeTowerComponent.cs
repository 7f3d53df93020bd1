/*
 * Freezes the unit that lands on a cell next to the tower, first playing the tower's freeze
 * animation; an empty target or an already frozen unit is skipped.
 */
using UnityEngine;
using Norveren.Event;


namespace Game.Gameplay.Towers
{
    public class FreezeTowerComponent : TowerComponent
    {
        protected override void ApplyMagicSpell(MagicSupport magicSupport,Cell targetCell)
        {
            if (targetCell == null)
                return;
            if (targetCell.unit.IsFrozen())
                return;
            PlayFreezeAnimation();
            magicSupport.SetMagic(MagicEffect.Freeze, 1);
            magicSupport.ApplyFreezeMagic(targetCell);
        }

        private void PlayFreezeAnimation()
        {
            Animator animator = gameObject.GetComponentInChildren<Animator>();
            Debug.Log(animator.gameObject.name);
            animator.SetTrigger("PlayFreeze");
        }
    }
}
