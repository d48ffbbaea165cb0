/*
 * Mutable collection of SensitivityLevel objects held in a private list. It adds in-place sorting
 * by priority and lookup by name, and every ICollection member delegates directly to the list.
 */
using System;
using System.Collections.Generic;

namespace Caltavex.Common.Policy.Inspector
{
    public class SensitivityLevelsCollection : ICollection<SensitivityLevel>
    {
        private readonly List<SensitivityLevel> levels_;

        public SensitivityLevelsCollection()
        {
            levels_ = new List<SensitivityLevel>();
        }

        public void Sort()
        {
            // Sorts by ascending priority, so 3, 1, 2 becomes 1, 2, 3; List.Sort is not stable, so
            // levels with equal priority may swap places.
            levels_.Sort((SensitivityLevel s1, SensitivityLevel s2) => { return s1.Priority - s2.Priority; });   
        }

        #region ICollection<SensitivityLevel> Members

        public System.Collections.Generic.IEnumerator<SensitivityLevel> GetEnumerator()
        {
            return levels_.GetEnumerator() as System.Collections.Generic.IEnumerator<SensitivityLevel>;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(SensitivityLevel level)
        {
            levels_.Add(level);

        }

        public void Clear()
        {
            levels_.Clear();
        }

        public bool Contains(SensitivityLevel level)
        {
            // Uses the list's default equality for SensitivityLevel.
            return levels_.Contains(level);
        }

        public void CopyTo(SensitivityLevel[] array, int arrayIndex)
        {
            levels_.CopyTo(array, arrayIndex);
        }

        public bool Remove(SensitivityLevel level)
        {
            return levels_.Remove(level);
        }

        public int Count
        {
            get { return levels_.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// Linear scan that returns the first level whose Name is an exact, case-sensitive match,
        /// or null when there is none; the indexer has no setter.
        /// </summary>
        public SensitivityLevel this[string levelName]
        {
            get
            {
                foreach (SensitivityLevel levelItr in levels_)
                {
                    if (levelItr.Name == levelName)
                        return levelItr;
                }
                return null;
            }
        }
    }
}
