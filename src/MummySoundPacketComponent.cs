/*
 * Inherits everything from BossSoundPacketComponent and adds no members.
 */
using UnityEngine;

public class MummySoundPacketComponent : BossSoundPacketComponent {


}
