// Values of Freeplay_link.train_power_type (FreePlay json "powertype").
public enum TrainPowerTypes
{
    Electro,
    Diesel
}
