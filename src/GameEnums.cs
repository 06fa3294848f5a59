public enum GameMode {
    eFreedrive,
    eBus,
    eTaxi,
    eRace
}

public enum InputMode {
    eTilt
}

public enum PTSQuality {
    eLow
}

// eNone means not chosen yet; it is not one of the gearbox toggles' indexes.
public enum GearboxType {
    eNone = -1
}

public enum MenuMode {
}

// Bus stops (1) and taxi stands (2) of the open world.
public enum IWDestinationType {
    IWDestination1,
    IWDestination2
}

// Layer numbers of the scenes.
public enum Layer {
    NPCIgnoreRaycast = 2  // people that rays pass through
}
