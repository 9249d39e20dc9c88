/*
 * Stores string values keyed by name, id and user id. Set returns a bool, and one of its overloads
 * records a creation date and an optional expiration date that the out-parameter Get returns.
 * GetByName returns every value for a name and user. The remaining methods clear a user's items or
 * move one or all items from one user id to another.
 */
using System;

namespace FENDANIA.Portal
{
    public interface IPortalPersistence
    {
        string Get    (string name, string id, string userId);
        string[] GetByName (string name, string userId);
        void Get(string name, string id, string userId, out string value, out DateTime createDate, out DateTime? expirationDate);

        bool Set   (string name, string id, string userId, string value);
        bool Set   (string name, string id, string userId, string value, DateTime createDate, DateTime? expirationDate);
        void Remove(string name, string id, string userId);

        void RemoveAllForUser(string userId);
        void MoveItemToUser(string name, string id, string orgUserId, string newUserId);
        void MoveAllItemsToUser(string orgUserId, string newUserId);
    }
}
