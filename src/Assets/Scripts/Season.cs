// Seasons in the order of Freeplay_link.season and the "_summer/_autumn/_winter/_spring" material suffixes.
public enum Season
{
    Summer,
    Autumn,
    Winter,
    Spring
}
