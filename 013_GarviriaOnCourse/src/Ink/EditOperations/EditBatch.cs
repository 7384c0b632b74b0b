/*
 * Groups several edit operations into one undoable step. Undo walks the edits from last to first
 * and Redo from first to last. Each edit receives the selection returned by the previous one, so
 * the batch returns the selection the final edit produced. PushBack, Back, PopBack and Dequeue let
 * the caller build and trim the batch between those calls.
 */
using System.Collections;

namespace Garviria.OnCourse.Ink.EditOperations
{
    /// <summary>
    /// EditBatch container class allows caller to push-back
    /// composite EditOperations and Undo-Redo-Clear.
    /// </summary>
    internal class EditBatch : EditOperation
    {
        /// <summary>
        /// Edits in the order they were performed; index 0 is the oldest.
        /// </summary>
        private ArrayList fEdits;

        public EditBatch(Doodle doodle) : base(doodle) { fEdits = new ArrayList(); }

        public override Selection Undo(Selection selection)
        {
            // Reverse order, because each edit is undone against the state its own later edits
            // left behind; for edits A then B, this runs B.Undo and then A.Undo.
            for (int i = fEdits.Count - 1; i >= 0; --i)
            {
                EditOperation edit = fEdits[i] as EditOperation;
                selection = edit.Undo(selection);
            }
            return selection;
        }

        public override Selection Redo(Selection selection)
        {
            // Forward order replays the edits as they were first done: A.Redo, then B.Redo.
            for (int i = 0; i < fEdits.Count; i++)
            {
                EditOperation edit = fEdits[i] as EditOperation;
                selection = edit.Redo(selection);
            }
            return selection;
        }

        /// <summary>
        /// Push edit onto back of queue.
        /// </summary>
        /// <param name="cmd"></param>
        public void PushBack(EditOperation cmd)
        {
            fEdits.Add(cmd);
        }

        /// <summary>
        /// Peek at the back of the queue.
        /// </summary>
        public EditOperation Back()
        {
            if (fEdits.Count == 0)
            {
                return null;
            }
            return fEdits[fEdits.Count - 1] as EditOperation;
        }

        /// <summary>
        /// Remove edit from the back of the queue.
        /// </summary>
        /// <returns></returns>
        public EditOperation PopBack()
        {
            // An empty batch returns null rather than throwing.
            if (fEdits.Count == 0)
            {
                return null;
            }
            EditOperation opr = fEdits[fEdits.Count - 1] as EditOperation;
            fEdits.RemoveAt(fEdits.Count - 1);
            return opr;
        }

        /// <summary>
        /// Remove edit from the front of the queue.
        /// </summary>
        internal EditOperation Dequeue()
        {
            if (fEdits.Count == 0)
            {
                return null;
            }
            EditOperation opr = fEdits[0] as EditOperation;
            // RemoveAt(0) shifts every remaining entry, so each Dequeue takes time in proportion
            // to the batch size.
            fEdits.RemoveAt(0);
            return opr;
        }

        public int Count { get { return fEdits.Count; } }

        /// <summary>
        /// Remove all batched edits.
        /// </summary>
        public void Clear()
        {
            fEdits.Clear();
        }
    }
}
