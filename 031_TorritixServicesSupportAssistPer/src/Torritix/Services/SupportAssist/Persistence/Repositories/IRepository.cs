using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Torritix.Services.SupportAssist.Persistence.Repositories
{
    /// <summary>
    /// Standard Repository
    /// </summary>
    /// <typeparam name="TEntity">Defines the type of object a IRepository should utilize</typeparam>
    public interface IRepository<TEntity> where TEntity : class
    {
        /// <summary>
        /// Gets the entity object of a particular Entity for the supplied id
        /// </summary>
        /// <param name="id">Entity Identifier</param>
        /// <returns>TEntity</returns>
        TEntity Get(int id);

        /// <summary>
        /// Returns all the localEntities
        /// </summary>
        /// <returns>IEnumerable</returns>
        IEnumerable<TEntity> GetAll();

        /// <summary>
        /// Returns all the filtered localEntities
        /// </summary>
        /// <param name="predicate">Lambda ExpressionTree</param>
        /// <returns>IEnumerable</returns>
        IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> predicate);

        /// <summary>
        /// Adds the supplied Entity
        /// </summary>
        /// <param name="entity"></param>
        void Add(TEntity entity);

        /// <summary>
        /// Adds the supplied Entity List
        /// </summary>
        /// <param name="entities"></param>
        void AddRange(IEnumerable<TEntity> entities);

        /// <summary>
        /// Removes the supplied Entity
        /// </summary>
        /// <param name="entity"></param>
        void Remove(TEntity entity);

        /// <summary>
        /// Removes all the supplied Entity
        /// </summary>
        /// <param name="entities"></param>
        void RemoveRange(IEnumerable<TEntity> entities);
    }
}
