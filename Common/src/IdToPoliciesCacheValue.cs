/*
 * Wraps a list of UInt32 policy ids as a cache value that can be locked against further additions.
 * The array constructors copy the ids into a new list. The List constructors keep the caller's
 * list itself, so later changes to that list show up here. Once SetReadOnly runs, or true is
 * passed as isReadOnly, every Add overload throws NotSupportedException, and no method in the
 * class clears the flag.
 */
using System;
using System.Collections.Generic;

namespace Caltavex
{
    public class IdToPoliciesCacheValue
    {
        private List<UInt32> _policies;
        private bool _isReadOnly;

        public IdToPoliciesCacheValue(UInt32 policy) : this(policy, false)
        {
        }

        public IdToPoliciesCacheValue(UInt32 policy, bool isReadOnly)
        {
            this._Init(new UInt32[] {policy}, isReadOnly);
        }

        public IdToPoliciesCacheValue(UInt32[] policies)
        {
            this._Init(policies, false);
        }

        public IdToPoliciesCacheValue(UInt32[] policies, bool isReadOnly)
        {
            this._Init(policies, isReadOnly);
        }

        public IdToPoliciesCacheValue(List<UInt32> policies)
        {
            // Passes validate as true because this path, unlike the array path, has not yet
            // checked for null.
            this._Init(policies, false, true);
        }

        public IdToPoliciesCacheValue(List<UInt32> policies, bool isReadOnly)
        {
            this._Init(policies, isReadOnly, true);
        }


        public bool IsReadOnly
        {
            get { return this._isReadOnly; }
        }

        /// <summary>
        /// This is one-way: after this call every Add overload throws.
        /// </summary>
        public void SetReadOnly()
        {
            this._isReadOnly = true;
        }


        public void Add(UInt32 policy)
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("You cannot change a read only cache value");
            }
            else
            {
                this._policies.Add(policy);
            }
        }

        public void Add(UInt32[] policies)
        {
            if (IsReadOnly) 
            {
                throw new NotSupportedException("You cannot change a read only cache value");
            }
            else
            {
                this._policies.AddRange(policies);
            }
        }

        public void Add(List<UInt32> policies)
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("You cannot change a read only cache value");
            }
            else
            {
                this._policies.AddRange(policies);
            }
        }

      
        /// <summary>
        /// With duplicate set to true, returns a new copy the caller may change freely. With false,
        /// returns the stored list, so changes made through it alter this value.
        /// </summary>
        public List<UInt32> GetPolicies(bool duplicate)
        {
            if (duplicate)
            {
                List<UInt32> newList = new List<UInt32>(this._policies.Count);
                newList.AddRange(this._policies);
                return newList;
            }
            else
            {
                return this._policies;
            }
        }

        public List<UInt32> GetPolicies()
        {
            // default
            return GetPolicies(false);
        }

        /// <summary>
        /// Copies the array so that later edits to the caller's array do not affect this value.
        /// Passes validate as false because the null check has just been done.
        /// </summary>
        private void _Init(UInt32[] policies, bool isReadOnly)
        {
            if (policies == null)
            {
                throw new ArgumentNullException("policies");
            }

            List<UInt32> newList = new List<UInt32>(policies.Length);
            newList.AddRange(policies);

            this._Init(newList, isReadOnly, false);
        }

        private void _Init(List<UInt32> policies, bool isReadOnly, bool validate)
        {
            if (validate && policies == null)
            {
                throw new ArgumentNullException("policies");
            }

            // Stores the reference without copying; for the List constructors this is the caller's
            // own list.
            this._policies = policies;
            this._isReadOnly = isReadOnly;
        }
    }


}
