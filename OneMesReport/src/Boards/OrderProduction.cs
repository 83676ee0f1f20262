/*
 * Gives the shift and workday periods containing the moment the instance was created, and disposes
 * the database client it opens.
 */
using One;
using System;

namespace One.MesReport.Boards {

	public class OrderProduction : IDisposable {

		private DateTime now = DateTime.Now;
		private Apewer.Source.IDbClient mes = OneSources.MesMain(true);
		public void Dispose() {
			mes.Dispose();
		}
	

		public Period CurrentShift() => MesReport.Period.Shift(now);

		public Period CurrentWorkday() => MesReport.Period.Workday(now);

		public Period CurrentWeek() {
			return null;
		}

	}
}
