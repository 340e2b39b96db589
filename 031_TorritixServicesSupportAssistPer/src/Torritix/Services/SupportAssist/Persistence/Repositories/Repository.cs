using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using NHibernate;
using Torritix.Services.SupportAssist.Persistence.Helpers;

namespace Torritix.Services.SupportAssist.Persistence.Repositories
{
    /// <summary>
    /// Repository of one table over the unit of work's session. The session is opened anew by each
    /// BeginTransaction, so it is read on every call; reads are materialised, since the session is
    /// closed by Complete or Rollback.
    /// </summary>
    /// <typeparam name="TEntity">Entity of the table</typeparam>
    public class Repository<TEntity> : IRepository<TEntity> where TEntity : class
    {
        private readonly UnitOfWork _unitOfWork;

        public Repository(UnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        private ISession Session => _unitOfWork.Session;

        public TEntity Get(int id)
        {
            // Identifiers are long, int or string columns: the id is given in the mapped type.
            Type idType = Session.SessionFactory.GetClassMetadata(typeof(TEntity)).IdentifierType.ReturnedClass;
            return Session.Get<TEntity>(Convert.ChangeType(id, idType));
        }

        public IEnumerable<TEntity> GetAll()
        {
            return Session.Query<TEntity>().ToList();
        }

        public IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> predicate)
        {
            return Session.Query<TEntity>().Where(predicate).ToList();
        }

        public void Add(TEntity entity)
        {
            Session.Save(entity);
        }

        public void AddRange(IEnumerable<TEntity> entities)
        {
            foreach (TEntity entity in entities)
            {
                Session.Save(entity);
            }
        }

        public void Remove(TEntity entity)
        {
            Session.Delete(entity);
        }

        public void RemoveRange(IEnumerable<TEntity> entities)
        {
            foreach (TEntity entity in entities.ToList())
            {
                Session.Delete(entity);
            }
        }
    }
}
