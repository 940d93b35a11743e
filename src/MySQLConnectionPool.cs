/*
 * Last-in, first-out store of MySQLConnection objects, where every method locks on the stack
 * itself. Pop returns null on an empty pool instead of throwing, and Push refuses null. The
 * capacity only sizes the stack at first, since Stack<T> grows past it.
 */
using System;
using System.Collections.Generic;

namespace Blizzard
{
    sealed class MySQLConnectionPool
    {
        private Stack<MySQLConnection> pool;

        public MySQLConnectionPool(int capacity)
        {
            pool = new Stack<MySQLConnection>(capacity);
        }

        public MySQLConnection Pop()
        {
            lock (pool)
            {
                if (pool.Count > 0)
                {
                    return pool.Pop();
                }
                else return null;
            }
        }
        public void Push(MySQLConnection item)
        {
            lock (pool)
            {
                if (item == null)
                {
                    throw new ArgumentNullException("Items added to a MySQLConnectionPool cannot be null");
                }
                pool.Push(item);
            }
        }

        public void Clear()
        {
            lock (pool)
            {
                pool.Clear();
            }
        }
    }
}
