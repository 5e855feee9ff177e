/*
 * Generic repository contract for any DBEntity keyed by Guid, covering add, update, upsert, single
 * and bulk delete, count and last-row lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using SelmeZa.Domain.Entities.DB;

namespace SelmeZa.Common.Interfaces.DB;

public interface IDatabaseRepository<T> where T: DBEntity
{
    T Get(Guid id);
    void Add(T item);
    void Update(T item);
    T Delete(Guid id);
    void DeleteMany(IEnumerable<Guid> ids);
    int Count();
    T FindLast();
    T FindLast(Expression<Func<T, bool>> filter);
    void Upsert(T item);
}
