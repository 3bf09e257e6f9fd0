/*
 * Declares the operations a store of T rows offers: create, mark and unmark as deleted, delete,
 * update, get by id, filtered and paged listing, and counting. All are abstract, so subclasses
 * supply the behaviour. T must be a class with a parameterless constructor.
 */
using System.Collections.Generic;

namespace MzDataAccess
{
    public abstract class Data<T>
        where T : class, new()
    {
        public abstract int Create(
            T dataObject);

        public abstract int MarkDeleted(
            int id);

        public abstract int MarkUndeleted(
            int id);

        public abstract int Delete(
            int id);

        public abstract int Update(
            int id,
            T dataObject);

        public abstract T Get(
            int id);

        public abstract List<T> List(
            DataWhereFilter whereFilter = null,
            DataLikeFilter likeFilter = null,
            DataOrderByFilter orderByFilter = null,
            int initialRecord = -1, int numRecords = -1);

        public abstract int GetRecordCount(
            bool includeDeleted = false);
    }
}
