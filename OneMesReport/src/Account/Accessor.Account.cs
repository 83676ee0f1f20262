/*
 * Writes an app menu's enabled flag to its enabled column, stored as 1 for true and 0 for false.
 */
using Apewer.Source;
using One.MesMain;

namespace One.MesReport.Account {
    internal class Accessor : One.MesReport.Accessor {

        public void SetAppMenuEnabled(string key, bool enabled) {
            var values = enabled == true ? 1L : 0L;
            SetColumn<AppMenu>("enabled", key, values);
        }
    }
}
