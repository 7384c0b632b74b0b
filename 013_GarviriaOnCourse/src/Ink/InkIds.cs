/*
 * Gives ink strokes stable identity objects that keep working when strokes get new numeric IDs.
 * InkIds keeps one StrokeId per numeric ID in a hashtable and creates it on first request, so
 * every lookup of the same ID returns the same object. Remap moves those objects to new IDs in
 * place, so every list holding them sees the new value. StrokeIds is an ordered list of those
 * objects with no duplicates and an optional cached Strokes collection. Changes made by ID drop
 * that cache, and GetStrokes rebuilds it from the IDs. Both classes lock on themselves around
 * their shared state.
 */
using System;
using System.Diagnostics;
using System.Collections;
using Microsoft.Ink;

namespace Garviria.OnCourse.Ink
{
    #region InkIds

    /// <summary>
    /// Maintains a cache of persistent IDs for ink manipulation.
    /// Ink stroke objects exlpicitly destroy their underlying COM
    /// object when destructed (destructed not finalized/disposed).
    /// Therefore it is risky and expensive at times to query
    /// ink strokes for their ID.
    /// </summary>
    public class InkIds
    {
        /// <summary>
        /// The Ink whose strokes the IDs refer to; StrokeIds uses it to build Strokes collections
        /// from IDs.
        /// </summary>
        private Microsoft.Ink.Ink fInk;
        /// <summary>
        /// Maps each int stroke ID to its single StrokeId object; existing entries are re-keyed
        /// only by Remap.
        /// </summary>
        private Hashtable fMap;

        public InkIds(Microsoft.Ink.Ink ink)
        {
            fInk = ink;
            fMap = new Hashtable();
        }

        public Microsoft.Ink.Ink Ink
        {
            get
            {
                return fInk;
            }
        }

        /// <summary>
        /// Returns the shared StrokeId for an ID, creating and caching it if absent, so two calls
        /// with 5 return the same object; the lock makes the check and the add one step.
        /// </summary>
        public StrokeId GetStrokeId(int id)
        {
            StrokeId strokeId;
            lock (this)
            {
                strokeId = fMap[id] as StrokeId;
                if (strokeId == null)
                {
                    strokeId = new StrokeId(id);
                    fMap.Add(id, strokeId);
                }
                return strokeId;
            }
        }

        public StrokeId GetStrokeId(Stroke stroke)
        {
            // Reads stroke.Id once; after that only the cached object is used.
            return GetStrokeId(stroke.Id);
        }

        public StrokeIds CreateStrokeIds()
        {
            return new StrokeIds(this);
        }

        public StrokeIds CreateStrokeIds(Stroke stroke)
        {
            return new StrokeIds(this, stroke);
        }

        public StrokeIds CreateStrokeIds(Strokes strokes)
        {
            return new StrokeIds(this, strokes);
        }

        /// <summary>
        /// Pairs strokes[i] with strokeIds[i] by position, so both must be in the same order and of
        /// equal length. Each old key is removed, the StrokeId is updated in place and re-added
        /// under its new ID. For example, the entry for 12 becomes the entry for 40, and every list
        /// holding that object now reports 40. A new ID must not already be a key, because
        /// Hashtable.Add throws on duplicates.
        /// </summary>
        internal void Remap(Strokes strokes, StrokeIds strokeIds)
        {
            Debug.Assert(strokes.Count == strokeIds.Count);
            lock (strokeIds)
            lock (this)
            {
                int id;
                for (int i = 0; i < strokeIds.Count; i++)
                {
                    fMap.Remove(strokeIds[i].Id);
                    id = strokes[i].Id;
                    strokeIds[i].Update(id);
                    fMap.Add(id, strokeIds[i]);
                }
            }
        }
    }

    /// <summary>
    /// List container of stroke IDs.
    /// </summary>
    public sealed class StrokeIds : IList
    {
        /// <summary>
        /// Registry that hands out the shared StrokeId objects this list holds.
        /// </summary>
        private InkIds fInkIds;
        /// <summary>
        /// Ordered StrokeId objects; Add and Insert skip any object already present.
        /// </summary>
        private ArrayList fIds;
        /// <summary>
        /// Cached Strokes for the IDs, or null when GetStrokes must rebuild it; the Stroke-based
        /// overloads keep it in step, while the ID-based ones set it to null.
        /// </summary>
        private Strokes fStrokes;

        #region Constructors

        /// <summary>
        /// Creates an empty stroke ID list.
        /// </summary>
        /// <param name="inkIds">InkIds.</param>
        internal StrokeIds(InkIds inkIds)
        {
            fInkIds = inkIds;
            fIds = new ArrayList();
            fStrokes = null;
        }

        /// <summary>
        /// Creates a stroke ID list containing the specified stroke.
        /// </summary>
        /// <param name="inkIds">InkIds.</param>
        /// <param name="stroke">The stroke to add to the list.</param>
        internal StrokeIds(InkIds inkIds, Stroke stroke)
            : this(inkIds)
        {
            // Records the ID, then starts a fresh cache that holds just this stroke.
            fIds.Add(fInkIds.GetStrokeId(stroke));
            fStrokes = fInkIds.Ink.CreateStrokes();
            fStrokes.Add(stroke);
        }

        /// <summary>
        /// Creates a stroke ID list containing the specified strokes.
        /// </summary>
        /// <param name="inkIds">InkIds.</param>
        /// <param name="strokes">The strokes to add to the list.</param>
        internal StrokeIds(InkIds inkIds, Strokes strokes)
            : this(inkIds)
        {
            if (strokes != null)
            {
                foreach (Stroke stroke in strokes)
                {
                    fIds.Add(fInkIds.GetStrokeId(stroke));
                }
            }
            // The caller's collection itself becomes the cache; a null argument gives an empty
            // list with no cache.
            fStrokes = strokes;
        }

        #endregion //Constructors


        #region Property Accessors

        /// <summary>
        /// Setting an element skips the duplicate check that Add and Insert perform.
        /// </summary>
        public StrokeId this[int index]
        {
            get
            {
                lock (this)
                {
                    return fIds[index] as StrokeId;
                }
            }
            set
            {
                lock (this)
                {
                    fIds[index] = value;
                    fStrokes = null;
                }
            }
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                this[index] = (StrokeId)value;
            }
        }

        public InkIds InkIds
        {
            get
            {
                return fInkIds;
            }
        }

        public Microsoft.Ink.Ink Ink
        {
            get
            {
                return fInkIds.Ink;
            }
        }

        #endregion //Property Accessors

        #region Members of ICollection

        public int Count
        {
            get
            {
                lock (this)
                {
                    return fIds.Count;
                }
            }
        }

        bool ICollection.IsSynchronized
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Members lock on this same object, so a caller locking SyncRoot shares their lock.
        /// </summary>
        object ICollection.SyncRoot
        {
            get
            {
                return this;
            }
        }

        bool IList.IsFixedSize
        {
            get
            {
                return false;
            }
        }

        bool IList.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        #endregion //Collection Members

        #region Members of IEnumerable

        /// <summary>
        /// Enumerates a snapshot array copied under the lock, so changing the list during a foreach
        /// does not affect the loop.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            lock (this)
            {
                return (fIds.ToArray(typeof(StrokeId)) as StrokeId[]).GetEnumerator();
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            fIds.CopyTo(array, index);
        }

        public void CopyTo(StrokeId[] array, int index)
        {
            ((ICollection)this).CopyTo(array, index);
        }

        #endregion //Enumerable Members

        #region Members of ISearchable


        /// <summary>
        /// Lookup goes through GetStrokeId, so an unknown stroke gets a new map entry; the result
        /// is then false because no list holds that new object.
        /// </summary>
        public bool Contains(Stroke stroke)
        {
            return Contains(fInkIds.GetStrokeId(stroke));
        }

        public bool Contains(int id)
        {
            return Contains(fInkIds.GetStrokeId(id));
        }

        /// <summary>
        /// StrokeId does not override Equals, so membership is by object identity; this matches by
        /// ID because InkIds hands out one object per ID.
        /// </summary>
        public bool Contains(StrokeId strokeId)
        {
            lock (this)
            {
                return fIds.Contains(strokeId);
            }
        }

        bool IList.Contains(object item)
        {
            return Contains((StrokeId)item);
        }

        public int IndexOf(Stroke stroke)
        {
            lock (this)
            {
                return IndexOf(fInkIds.GetStrokeId(stroke));
            }
        }

        public int IndexOf(int id)
        {
            lock (this)
            {
                return IndexOf(fInkIds.GetStrokeId(id));
            }
        }

        public int IndexOf(StrokeId strokeId)
        {
            lock (this)
            {
                return fIds.IndexOf(strokeId);
            }
        }

        int IList.IndexOf(object item)
        {
            return IndexOf((StrokeId)item);
        }

        #endregion //Searchable Members

        #region Members of IList

        /// <summary>
        /// Returns the new index, or -1 when the stroke is already present; a live cache gets the
        /// stroke too, so it stays usable.
        /// </summary>
        public int Add(Stroke stroke)
        {
            lock (this)
            {
                StrokeId strokeId = fInkIds.GetStrokeId(stroke);
                if (!fIds.Contains(strokeId))
                {
                    int retval = fIds.Add(strokeId);
                    if (fStrokes != null)
                    {
                        fStrokes.Add(stroke);
                    }
                    return retval;
                }
                return -1;
            }
        }

        /// <summary>
        /// Goes through Add(Stroke) one stroke at a time, so duplicates are skipped individually.
        /// </summary>
        public void Add(Strokes strokes)
        {
            foreach (Stroke stroke in strokes)
            {
                Add(stroke);
            }
        }

        public int Add(int id)
        {
            return Add(fInkIds.GetStrokeId(id));
        }

        /// <summary>
        /// Without the Stroke object the cache cannot be extended, so it is dropped for GetStrokes
        /// to rebuild.
        /// </summary>
        public int Add(StrokeId strokeId)
        {
            lock (this)
            {
                if (!fIds.Contains(strokeId))
                {
                    int retval = fIds.Add(strokeId);
                    fStrokes = null;
                    return retval;
                }
                return -1;
            }
        }

        public void Add(StrokeIds strokeIds)
        {
            foreach (StrokeId strokeId in strokeIds)
            {
                Add(strokeId);
            }
        }

        int IList.Add(object item)
        {
            return Add((StrokeId)item);
        }

        public void Insert(int index, Stroke stroke)
        {
            lock (this)
            {
                StrokeId strokeId = fInkIds.GetStrokeId(stroke);
                if (!fIds.Contains(strokeId))
                {
                    fIds.Insert(index, strokeId);
                    if (fStrokes != null)
                    {
                        fStrokes.Add(stroke);
                    }
                }
            }
        }

        /// <summary>
        /// The index advances after every call, so the strokes keep their order; a skipped
        /// duplicate still advances it.
        /// </summary>
        public void Insert(int index, Strokes strokes)
        {
            foreach (Stroke stroke in strokes)
            {
                Insert(index++, stroke);
            }
        }

        public void Insert(int index, int id)
        {
            Insert(index, fInkIds.GetStrokeId(id));
        }

        public void Insert(int index, StrokeId strokeId)
        {
            lock (this)
            {
                if (!fIds.Contains(strokeId))
                {
                    fIds.Insert(index, strokeId);
                    fStrokes = null;
                }
            }
        }

        public void Insert(int index, StrokeIds strokeIds)
        {
            foreach (StrokeId strokeId in strokeIds)
            {
                Insert(index++, strokeId);
            }
        }

        void IList.Insert(int index, object item)
        {
            Insert(index, (StrokeId)item);
        }

        /// <summary>
        /// Removes the stroke from both the list and the live cache; a stroke not in the list
        /// leaves the list unchanged.
        /// </summary>
        public void Remove(Stroke stroke)
        {
            lock (this)
            {
                StrokeId strokeId = fInkIds.GetStrokeId(stroke);
                fIds.Remove(strokeId);
                if (fStrokes != null)
                {
                    fStrokes.Remove(stroke);
                }
            }
        }

        public void Remove(Strokes strokes)
        {
            foreach (Stroke stroke in strokes)
            {
                Remove(stroke);
            }
        }

        public void Remove(int id)
        {
            Remove(fInkIds.GetStrokeId(id));
        }

        /// <summary>
        /// The matching Stroke is not at hand, so the cache is dropped rather than edited.
        /// </summary>
        public void Remove(StrokeId strokeId)
        {
            lock (this)
            {
                fIds.Remove(strokeId);
                fStrokes = null;
            }
        }

        public void Remove(StrokeIds strokeIds)
        {
            foreach (StrokeId strokeId in strokeIds)
            {
                Remove(strokeId);
            }
        }


        void IList.Remove(object item)
        {
            Remove((StrokeId)item);
        }

        public void RemoveAt(int index)
        {
            lock (this)
            {
                fIds.RemoveAt(index);
                fStrokes = null;
            }
        }

        public void Clear()
        {
            lock (this)
            {
                fIds.Clear();
                fStrokes = null;
            }
        }

        #endregion Members of IList

        /// <summary>
        /// Rebuilds the cache when it is missing or holds any deleted stroke, by asking the Ink for
        /// strokes with the current IDs. If CreateStrokes throws because a stroke is gone, the
        /// strokes of the other IDs are cached instead.
        /// </summary>
        public Strokes GetStrokes()
        {
            lock (this)
            {
                if (fStrokes != null)
                {
                    foreach (Stroke stroke in fStrokes)
                    {
                        if (stroke.Deleted)
                        {
                            fStrokes = null;
                            break;
                        }
                    }
                }

                if (fStrokes == null)
                {
                    int[] ids = new int[fIds.Count];
                    for (int i = 0; i < fIds.Count; i++)
                    {
                        ids[i] = (fIds[i] as StrokeId).Id;
                    }
                    try
                    {
                        fStrokes = fInkIds.Ink.CreateStrokes(ids);
                    }
                    catch (Exception)
                    {
                        fStrokes = fInkIds.Ink.CreateStrokes();
                        foreach (int id in ids)
                        {
                            try
                            {
                                fStrokes.Add(fInkIds.Ink.CreateStrokes(new int[] { id }));
                            }
                            catch (ArgumentException)
                            {
                            }
                        }
                    }

                }

                // Since strokes is cached, create new copy so strokes aren't extracted from the cache.
                Strokes strokes = fStrokes.Ink.CreateStrokes();
                strokes.Add(fStrokes); 
                return strokes;
            }
        }

        public StrokeId[] ToArray()
        {
            lock (this)
            {
                return fIds.ToArray(typeof(StrokeId)) as StrokeId[];
            }
        }

        /// <summary>
        /// Equal when both lists use the same InkIds object and hold the same IDs in the same
        /// order; [3,7] and [7,3] are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is StrokeIds)
            {
                StrokeIds Ids = obj as StrokeIds;
                if (!Ids.fInkIds.Equals(this.fInkIds)) { return false; }

                int[] thisIds = new int[this.fIds.Count];
                for (int i = 0; i < this.fIds.Count; i++)
                {
                    thisIds[i] = (this.fIds[i] as StrokeId).Id;
                }


                int[] otherIds = new int[Ids.fIds.Count];
                for (int i = 0; i < Ids.fIds.Count; i++)
                {
                    otherIds[i] = (Ids.fIds[i] as StrokeId).Id;
                }
                
                if (otherIds.Length != thisIds.Length) { return false; }
                for (int i = 0; i < thisIds.Length; i++)
                {
                    if (otherIds[i] != thisIds[i]) { return false; }
                }
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            int hash = fInkIds.GetHashCode();
            for (int i = 0; i < fIds.Count; i++)
            {
                hash = hash * 31 + (fIds[i] as StrokeId).Id;
            }
            return hash;
        }
    }

    /// <summary>
    /// Container of persisted stroke ID.
    /// </summary>
    public class StrokeId
    {
        /// <summary>
        /// Current numeric ID; changed only through Update, which InkIds.Remap calls.
        /// </summary>
        private int fId;

        internal StrokeId(int id)
        {
            fId = id;
        }

        public int Id
        {
            get
            {
                lock (this)
                {
                    return fId;
                }
            }
        }

        /// <summary>
        /// Retargets this existing identity, so every list and map holding the object sees the new
        /// ID.
        /// </summary>
        internal void Update(int id)
        {
            lock (this)
            {
                fId = id;
            }
        }
    }

    #endregion //InkIds
}
