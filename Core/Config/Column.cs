/*
 * Pairs a column name with its value as text for custom-data requests.
 */
namespace Norbevik.Core.Config
{
    public struct Column
    {
        public string Name;
        public string Data;

        public Column(string Name, string Data)
        {
            this.Name = Name;
            this.Data = Data;
        }
    }
}
