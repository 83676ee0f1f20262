// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using System;
using System.Data;

namespace Apewer.Source
{

    /// <summary>The result of a query: success, error message and the rows read.</summary>
    public interface IQuery : IDisposable
    {

        bool Success { get; }

        string Message { get; }

        /// <summary>Number of rows.</summary>
        int Rows { get; }

        /// <summary>Number of columns.</summary>
        int Columns { get; }

        DataTable Table { get; }

        object Value(int row = 0, int column = 0);

        object Value(int row, string column);

        string Text(int row = 0, int column = 0);

        string Text(int row, string column);

        int Int32(int row = 0, int column = 0);

        int Int32(int row, string column);

        long Int64(int row = 0, int column = 0);

        long Int64(int row, string column);

        double Double(int row = 0, int column = 0);

        double Double(int row, string column);

        decimal Decimal(int row = 0, int column = 0);

        decimal Decimal(int row, string column);

        /// <summary>Null where the cell is empty or no date.</summary>
        Class<DateTime> DateTime(int row = 0, int column = 0);

        Class<DateTime> DateTime(int row, string column);

        /// <summary>One instance of T per row, its properties set from the columns of their [Column] names (or their own names).</summary>
        T[] Fill<T>();

        object[] Fill(Type model);

        /// <summary>The rows as sets of column name and value.</summary>
        Apewer.ObjectSet[] ObjectSet();

    }

}
