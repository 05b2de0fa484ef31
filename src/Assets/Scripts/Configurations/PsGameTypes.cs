namespace ValbeZo
{
    /// <summary>Resource and shop types, as the front-end numbers them; the coin shop is 0 (PsScreenShop.Init).</summary>
    public enum ResourceType
    {
        MONEY_PREMIUM = 0,
        VIP = 1,
        SHIP = 2,
        MONEY_REAL = 3,
        COIN_ID = 4
    }

    /// <summary>The parts of the game configuration the front-end sends.</summary>
    enum ConfType
    {
        SHIPS = 0,
        VIPS = 1,
        STATISTICS = 2,
        RESOURCES = 3
    }

    /// <summary>The data types of the client stats.</summary>
    enum PsDataTypes
    {
        DATA_TYPE_PUBLIC = 0
    }

    /// <summary>Fish by ship id.</summary>
    enum FishType
    {
        None = 0,
        Piranha = 1,
        Shark = 2,
        Catfish = 3,
        Pufferfish = 4
    }

    /// <summary>Abilities and buttons; the names are the server's boost class names.</summary>
    enum BoostType
    {
        CFire,
        CAttack,
        AnyBoost,
        CCheatMass,
        CCheatMassDown,
        CCheatSelfKill,
        CCheatResetCooldown,
        CShipBoostAccelerator,
        CShipBoostElectricShock,
        CShipBoostFastGlue,
        CShipBoostFirework,
        CShipBoostInvisibility,
        CShipBoostInvulnerability,
        CShipBoostMagnetism,
        CShipBoostSlowRocket
    }

    /// <summary>A blob's emotion, numbered as the game server sends it.</summary>
    enum BlobEmotion
    {
        NONE = 0,
        IDLE,
        TURN,
        ANGER,
        FRIGHT,
        SORROW,
        GLOAT,
        SATISFACTION,
        SURPRISE,
        SHOCK
    }

    /// <summary>The kinds of objects on the game field.</summary>
    enum FieldObjectType
    {
        PsPlayer,
        PsBlob,
        PsPlankton,
        PsThorn,
        PsRocket,
        PsSlowRocket
    }

    /// <summary>The front-end's answer to a login.</summary>
    enum AuthResult
    {
        Success = 0,
        AlreadyLoggedIn,
        CreateProfile
    }

    /// <summary>The front-end's answer to a profile creation.</summary>
    enum CreateProfileResult
    {
        Success = 0,
        NameIsNotValid,
        ProfileAlreadyExists
    }

    /// <summary>The front-end's answer to a start game request.</summary>
    enum StartGameResult
    {
        Success = 0,
        ErrorNoGameRoomsAvailable
    }
}
