/*
 * Concrete boss sound packet; every clip field and getter comes from the base class.
 */
using UnityEngine;

public class AnubisSoundPacketComponent : BossSoundPacketComponent {
}
