namespace OpenMinimap.Tracking
{
    // What a marker stands for; each kind has its own settings, icon and colour.
    public enum MapKind
    {
        Teleporter,
        Chest,
        GoldChest,
        CategoryChest,
        Barrel,
        EquipmentBarrel,
        CommandCube,
        VoidPotential,
        Shrine,
        NewtAltar,
        Drone,
        DroneBroken,
        Scrapper,
        Printer,
        Multishop,
        MultishopTriple,
        Portal,
        Relic,
        Other,
        GroundItem,
        OtherPlayer,
        Minion,
        Enemy,
        EnemyElite,
        EnemyBoss
    }
}
