namespace One.MesReport {

    partial class Dao {

        /// <summary>
        /// Names the store that OneAccessor.SourceGetter opens for each call.
        /// </summary>
        private Dao(string store) {
            Store = store;
        }
    }
}
