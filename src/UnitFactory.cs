/*
 * Turns the integer prefab type codes from UnitBase.TypeUnitPrefab into unit instances and back.
 * CreateUnit maps a code to a prefab name, loads that prefab from Resources under Prefabs/,
 * instantiates it and returns its UnitBase component. The same codes select a boss sound packet
 * prefab, and GetTypePrefabFromName reverses the name mapping.
 */
using UnityEngine;

public class UnitFactory 
{
    /// <summary>
    /// Boss codes start at this value and span COUNT_BOSS_PREFABS codes, that is 1 through 4,
    /// matching the four sound packet branches below.
    /// </summary>
    public const int TYPE_PREFAB_OF_FIRST_BOSS = 1;
    private const int COUNT_BOSS_PREFABS = 4;

    // path
    private const string PATH_UNIT_PREFABS = "Prefabs/";

    // names of prefabs
    private const string NAME_COMMON_UNIT = "Unit";
    private const string NAME_MUMMY_UNIT = "Mummy";
    private const string NAME_DRAGON_UNIT = "Dragon";
    private const string NAME_BERSERK_UNIT = "Berserk";
    private const string NAME_ANUBIS_UNIT = "Anubis";

    public UnitBase CreateUnit(int typeUnitPrefab)
    {
        var namePrefab = this.GetNamePrefabFromType(typeUnitPrefab);
        var pathToUnit = PATH_UNIT_PREFABS + namePrefab;

        // Resources.Load returns null for an unknown path, and Instantiate then fails; the
        // returned component is null if the prefab has no UnitBase.
        Object unitPrefab = Resources.Load(pathToUnit);

        GameObject gameObjectUnitInstancied = (GameObject)Object.Instantiate(unitPrefab);

        var unitInstancied = gameObjectUnitInstancied.gameObject.GetComponent<UnitBase>();

        return unitInstancied;   
    }

    public string GetNamePrefabFromType(int typeUnitPrefab)
    {
        // Any code outside 0 to 4 falls through to the dragon prefab name instead of failing.
        if(typeUnitPrefab.Equals(UnitBase.TypeUnitPrefab.COMMON))
        {
            return NAME_COMMON_UNIT;
        }
        if (typeUnitPrefab.Equals(UnitBase.TypeUnitPrefab.MUMMY))
        {
            return NAME_MUMMY_UNIT;
        }
        if (typeUnitPrefab.Equals(UnitBase.TypeUnitPrefab.BERSERK))
        {
            return NAME_BERSERK_UNIT;
        }
        if (typeUnitPrefab.Equals(UnitBase.TypeUnitPrefab.DRAGON))
        {
            return NAME_DRAGON_UNIT;
        }
        if (typeUnitPrefab.Equals(UnitBase.TypeUnitPrefab.ANUBIS))
        {
            return NAME_ANUBIS_UNIT;
        }

        return NAME_DRAGON_UNIT;
    }

    public int GetTypePrefabFromName(string name)
    {
        // Exact, case-sensitive match against the prefab names; unlike the forward mapping, an
        // unknown name throws instead of falling back to a default.
        if (name.Equals(UnitFactory.NAME_COMMON_UNIT))
        {
            return UnitBase.TypeUnitPrefab.COMMON;
        }
        if (name.Equals(UnitFactory.NAME_MUMMY_UNIT))
        {
            return UnitBase.TypeUnitPrefab.MUMMY;
        }
        if (name.Equals(UnitFactory.NAME_BERSERK_UNIT))
        {
            return UnitBase.TypeUnitPrefab.BERSERK;
        }
        if (name.Equals(UnitFactory.NAME_DRAGON_UNIT))
        {
            return UnitBase.TypeUnitPrefab.DRAGON;
        }
        if (name.Equals(UnitFactory.NAME_ANUBIS_UNIT))
        {
            return UnitBase.TypeUnitPrefab.ANUBIS;
        }
        throw new System.Exception("UnitFactory::GetTypePrefabFromName [No type]");
    }

    public IBossSoundPacket GetBossSoundPacketByTypePrefab(int typeUnitPrefab)
    {
        // Each branch loads the sound packet prefab and returns the component from the loaded
        // asset without instantiating it; COMMON and any unknown code throw.
        if (typeUnitPrefab.Equals(UnitBase.TypeUnitPrefab.MUMMY))
        {
            GameObject mummySoundPacket = (GameObject)Resources.Load("Prefabs/Sounds/MummySoundPacket");
            return mummySoundPacket.GetComponent<MummySoundPacketComponent>();
        }

        if (typeUnitPrefab.Equals(UnitBase.TypeUnitPrefab.BERSERK))
        {
            GameObject berserkSoundPacket = (GameObject)Resources.Load("Prefabs/Sounds/BerserkSoundPacket");
            return berserkSoundPacket.GetComponent<BerserkSoundPacketComponent>();
        }

        if (typeUnitPrefab.Equals(UnitBase.TypeUnitPrefab.DRAGON))
        {
            GameObject dragonSoundPacket = (GameObject)Resources.Load("Prefabs/Sounds/DragonSoundPacket");
            return dragonSoundPacket.GetComponent<DragonSoundPacketComponent>();
        }

        if (typeUnitPrefab.Equals(UnitBase.TypeUnitPrefab.ANUBIS))
        {
            GameObject anubisSoundPacket = (GameObject)Resources.Load("Prefabs/Sounds/AnubisSoundPacket");
            return anubisSoundPacket.GetComponent<AnubisSoundPacketComponent>();
        }

        throw new System.Exception("UnitFactory::GetNamePrefabFromType [Invalid argument]");
    }

    public int GetCounBossPrefabs()
    {
        return UnitFactory.COUNT_BOSS_PREFABS;
    }

}
