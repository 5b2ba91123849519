/*
 * Column header whose title is fixed at construction; RelationsDataSource builds one per column,
 * titled with its one-based number.
 */
using TelriVio;

namespace EvvaRex.DB_Manager
{
    public class SimpleColumnDataModel : IColumnHeaderModel
    {
        private string _title;

        public string Title
        {
            get { return _title; }
        }

        public SimpleColumnDataModel(string title)
        {
            _title = title;
        }
    }
}
