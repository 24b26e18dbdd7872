// Settings handed from the menu to the level; one instance for the whole run, so it outlives scene loads.
public class DataSettings
{
	public static DataSettings DS = new DataSettings();

	/// <summary>
	/// Stays 60 until SetWagonCount changes it.
	/// </summary>
	public int Max_wagon_count = 60;
	public int steps_to_refresh_objects = 10;

	public void SetWagonCount(int count)
	{
		Max_wagon_count = count;
	}
}
