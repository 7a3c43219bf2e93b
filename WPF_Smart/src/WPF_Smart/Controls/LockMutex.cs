/*
 * Wraps a per-asset lock taken through TimeLineControl.GetLock. It remembers the asset id and
 * whether this instance holds the lock, so Release calls ReleaseLock only when the lock is held.
 * The constructors that take an asset or an id try to lock at once. SetAsset and SetAssetID only
 * change the target, after first releasing any held lock, and Get takes the lock later on demand.
 * The finalizer releases a lock that is still held.
 */
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    public class LockMutex
    {
        /// <summary>
        /// Zero means no asset; Get returns false and IsValid reports false while it is zero.
        /// </summary>
        private long assetid = 0;
        private bool locked = false;

        public LockMutex()
        {
        }

        public LockMutex(ElneRel.SmartDispo.BusinessObjects.Asset asset)
        {
            if (asset == null)
            {
                return;
            }
            assetid = asset.AssetID;
            locked = TimeLineControl.GetLock(asset);
        }

        public LockMutex(long AssetID)
        {
            if (AssetID == 0)
            {
                return;
            }
            assetid = AssetID;
            locked = TimeLineControl.GetLock(assetid);
        }

        public void SetAsset(ElneRel.SmartDispo.BusinessObjects.Asset asset)
        {
            if (asset == null)
            {
                return;
            }
            // The lock on the old asset is dropped, and the new asset is not locked until Get is
            // called.
            if (assetid != 0)
            {
                Release();
            }
            assetid = asset.AssetID;
        }

        public void SetAssetID(long AssetID)
        {
            if (AssetID == 0)
            {
                return;
            }
            if (assetid != 0)
            {
                Release();
            }
            assetid = AssetID;
        }

        /// <summary>
        /// The finalizer runs on the collector's schedule, so a caller that needs the lock freed at
        /// a known point must call Release itself.
        /// </summary>
        ~LockMutex()
        {
            Release();
        }

        public void Release()
        {
            if (locked == false)
            {
                return;
            }

            TimeLineControl.ReleaseLock(assetid);

            locked = false;
        }

        public bool Get()
        {
            // When the lock is already held, GetLock is not called again.
            if (locked)
            {
                return locked;
            }
            if (assetid == 0)
            {
                return false;
            }

            locked = TimeLineControl.GetLock(assetid);

            return locked;
        }

        public bool IsLocked()
        {
            return locked;
        }

        public bool IsValid()
        {
            return assetid != 0;
        }
    }



}
