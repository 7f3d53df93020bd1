/*
 * Another concrete boss sound packet that relies only on the inherited clip fields and getters.
 */
using UnityEngine;

public class BerserkSoundPacketComponent : BossSoundPacketComponent {	
}
