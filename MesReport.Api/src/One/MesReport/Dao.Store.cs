namespace One.MesReport {

    partial class Dao {

        /// <summary>
        /// Names the store that OneAccessor.SourceGetter opens for each call. A null store (mymesModel's) is the
        /// MES MySQL store, whose tables its SQL names js_mes.
        /// </summary>
        private Dao(string store) {
            Store = store ?? "js_mes";
            InitSets();
        }
    }
}
