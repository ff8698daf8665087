/*
 * Carries one import file path, stored as given and settable afterward.
 */
namespace ELBELIA.Alta.Messaging
{
    public class MapData
    {
        public MapData(string csvPathAndName)
        {
            ImportFilePath = csvPathAndName;
        }
        public string ImportFilePath { get; set; }
    }
}
