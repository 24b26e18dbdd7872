// Weather of a season (same numbers as Season): summer is sunny, spring is rainy.
public enum weather
{
    sun,
    autumn,
    winter,
    rain
}
