/*
 * Declares two table-level data-access contracts. One returns DataTable or int results, and the
 * other wraps the same operations in IResponse. Lookups, deletes and single-field updates find a
 * row by an id column name and its value, both passed as strings.
 */
using System.Data;
using MagicResponse;

namespace MagicData
{
    /// <summary>
    /// With no access modifier this interface is internal, so only this assembly can see it.
    /// </summary>
    interface IDataManagerBase
    {
        DataTable getRecord(string IdField, string IdFieldValue, string TableName);
        int insRecord(string TableName, object data);
        int delRecord(string IdField, string IdFieldValue, string TableName);
        int updRecord(string IdField, string IdFieldValue, string FieldToUpdate, string UpdateValue, string TableName);
        int updRecord(string TableName, object data);
        DataTable getAllRecords(string TableName);
    }

    public interface IDataManagerExtended
    {
        IResponse getRecordM(string IdField, string IdFieldValue, string TableName);
        IResponse insRecordM(string TableName, object data);
        IResponse delRecordM(string IdField, string IdFieldValue, string TableName);
        IResponse updRecordM(string IdField, string IdFieldValue, string FieldToUpdate, string UpdateValue, string TableName);
        IResponse updRecordM(string TableName, object data);
        IResponse getAllRecordsM(string TableName);
    }
}
