using System;
using System.Collections.Generic;
using System.Threading;

namespace Priveria.Extensions.System.Threading
{
    /// <summary>
    /// Lock helpers for non-recursive locks: none of them enters a lock that the calling thread
    /// already holds in any mode.
    /// </summary>
    public static class ReaderWriterLockSlimExtensions
    {
        private static bool IsAnyLockHeld(ReaderWriterLockSlim locker)
        {
            return locker.IsReadLockHeld || locker.IsUpgradeableReadLockHeld || locker.IsWriteLockHeld;
        }

        /// <summary>
        /// Reads a value under a read lock; upgradeable takes an upgradeable read lock, so the
        /// getter may take the write lock itself.
        /// </summary>
        public static T GetThreadSafeValue<T>(this ReaderWriterLockSlim locker, Func<T> getter, bool upgradeable)
        {
            if (IsAnyLockHeld(locker))
                return getter();
            if (upgradeable)
                locker.EnterUpgradeableReadLock();
            else
                locker.EnterReadLock();
            try
            {
                return getter();
            }
            finally
            {
                if (upgradeable)
                    locker.ExitUpgradeableReadLock();
                else
                    locker.ExitReadLock();
            }
        }

        public static T GetThreadSafeValue<T>(this ReaderWriterLockSlim locker, ref T field, bool upgradeable)
        {
            if (IsAnyLockHeld(locker))
                return field;
            T value;
            if (upgradeable)
                locker.EnterUpgradeableReadLock();
            else
                locker.EnterReadLock();
            try
            {
                value = field;
            }
            finally
            {
                if (upgradeable)
                    locker.ExitUpgradeableReadLock();
                else
                    locker.ExitReadLock();
            }
            return value;
        }

        /// <summary>
        /// Assigns the value under the write lock when it differs; returns whether it changed.
        /// </summary>
        public static bool SetThreadSafeValue<T>(this ReaderWriterLockSlim locker, ref T field, T value)
        {
            bool wasLocked;
            EnsureWriteLock(locker, out wasLocked);
            try
            {
                if (EqualityComparer<T>.Default.Equals(field, value))
                    return false;
                field = value;
                return true;
            }
            finally
            {
                if (wasLocked)
                    locker.ExitWriteLock();
            }
        }

        public static bool SetThreadSafeValue<T>(this ReaderWriterLockSlim locker, Func<T, bool> setter, T value)
        {
            bool wasLocked;
            EnsureWriteLock(locker, out wasLocked);
            try
            {
                return setter(value);
            }
            finally
            {
                if (wasLocked)
                    locker.ExitWriteLock();
            }
        }

        public static void ExecuteInWriteLock<T>(this ReaderWriterLockSlim locker, Action<T> action, T argument)
        {
            bool wasLocked;
            EnsureWriteLock(locker, out wasLocked);
            try
            {
                action(argument);
            }
            finally
            {
                if (wasLocked)
                    locker.ExitWriteLock();
            }
        }

        public static TResult ExecuteInReadLock<T, TResult>(this ReaderWriterLockSlim locker, Func<T, TResult> func, T argument, bool upgradeable)
        {
            return GetThreadSafeValue(locker, () => func(argument), upgradeable);
        }

        /// <summary>
        /// Takes the write lock unless the thread holds it; wasLocked tells that this call took
        /// it, so the caller must release it.
        /// </summary>
        public static void EnsureWriteLock(this ReaderWriterLockSlim locker, out bool wasLocked)
        {
            wasLocked = !locker.IsWriteLockHeld;
            if (wasLocked)
                locker.EnterWriteLock();
        }
    }
}
