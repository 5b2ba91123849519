namespace TelriVio
{
    /// <summary>Asks the cubes tab of the DB Manager to show its cubes again.</summary>
    public class UpdateCubesTabMessage
    {
    }

    /// <summary>Asks the cubes tab of the DB Manager to read the database's structure again.</summary>
    public class UpdateCubesTabDataDictionaryMessage
    {
    }
}
