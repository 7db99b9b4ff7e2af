/*
 * Applies a drawing's sort-entities table to an entity collection. Loaded registers each table
 * with the converter and keeps the converter for later use. SortEntitiesByHandle then sets the
 * table's new handles as temporary sort keys, sorts the collection, and puts back the entities'
 * previous sort keys. ReplaceHandles does the mapping: it indexes the collection by Handle and has
 * the converter assign a fresh handle to any entity whose handle is already taken.
 */
namespace CADImport
{
  using System;
  using System.Collections.Generic;
  using System.Windows.Forms;

  /// <summary>
  /// CADSortEntitiesTable class.
  /// <para><b>2D</b></para>
  /// </summary>
  [Serializable]
  public class CADSortEntsTable : CADEntity
  {
    /// <summary>
    /// Set by Loaded and cleared by Dispose. ReplaceHandles uses it only to renumber entities with
    /// duplicate handles, so if Loaded has not run, any duplicate ends the run with a message.
    /// </summary>
    private CADConverter converter;
    /// <summary>Current object handle.</summary>
    internal UInt64 handleValue;
    /// <summary>New handles.</summary>
    internal CADCollection<UInt64> newHandles;
    /// <summary>Old handles.</summary>
    internal CADCollection<UInt64> oldHandles;

    public override void Dispose()
    {
      CADConst.DisposeObject(newHandles);
      CADConst.DisposeObject(oldHandles);
      newHandles = null;
      oldHandles = null;

      converter = null;
      base.Dispose();
    }

    public CADCollection<UInt64> HandlesNew
    {
      get 
      {
        return(newHandles);
      }
    }

    public CADCollection<UInt64> HandlesOld
    {
      get 
      {
        return(oldHandles);
      }
    }

    public CADSortEntsTable() : base()
    {
      oldHandles = new CADCollection<UInt64>();
      newHandles = new CADCollection<UInt64>();
    }

    /// <summary>
    /// Returns false without touching any entity when either handle list is empty. Each changed
    /// entity and its previous sortHandle are appended to ents and hnds at the same position, so
    /// the caller can restore them pairwise.
    /// </summary>
    internal bool ReplaceHandles(CADEntityCollection list, List<CADEntity> ents, List<UInt64> hnds)
    {
      if ((oldHandles.Count == 0) || (newHandles.Count == 0))     
         return(false);
      UInt64 OldH = 0;
      UInt64 CurH = 0;
      
      if (list.Count > 0)
      {
        Dictionary<UInt64, int> dupH = new Dictionary<UInt64, int>(list.Count);
        try
        {
          // After the first duplicate is repaired, later entities are checked before Add, so
          // repeated handles are renumbered without going through the exception.
          bool addErrFix = false;
          for (int i = 0; i < list.Count; i++)
          {
            CADEntity ent = list[i];
            try
            {
              if (addErrFix && dupH.ContainsKey(ent.Handle))
              {
                ent.Handle = 0;
                converter.SetHandle(ent);
              }
              dupH.Add(ent.Handle, i);
            }
            catch(Exception ex)
            {
              if (converter != null)
              {
                addErrFix = true;
                try
                {
                  // Zeroing the handle before SetHandle lets the converter give the entity a new
                  // one, and the entity is then indexed under that handle.
                  ent.Handle = 0;
                  converter.SetHandle(ent);
                  dupH.Add(ent.Handle, i);
                  continue;
                }
                catch
                {
                  MessageBox.Show(string.Concat("Message [", ex.Message, "]", '\r', ex.StackTrace), "ReplaceHandles: add in dictionary", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                  return(false);
                }
              }
              MessageBox.Show(string.Concat("Message [", ex.Message, "]", '\r', ex.StackTrace), "ReplaceHandles: add in dictionary", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
              return(false);
            }
          }
          int index = -1;
          // Example: old [A, B] and new [B, A] give the entity with handle A the sort key B, and
          // the entity with handle B the key A. Pairs with equal handles, or with an old handle
          // not found in the list, are skipped.
          for (int i = 0; i < oldHandles.Count; i++)
          {
            try
            {
              CurH = newHandles[i];
              OldH = oldHandles[i];
              if (OldH != CurH)
              {
                if (dupH.TryGetValue(OldH, out index) && index > -1)
                {
                  CADEntity ent = list[index];
                  ents.Add(ent);
                  hnds.Add(ent.sortHandle);
                  ent.sortHandle = CurH;
                }
              }
            }
            catch(Exception ex)
            {
              MessageBox.Show(string.Concat("Message [", ex.Message, "]", '\r', ex.StackTrace), "ReplaceHandles: change handles", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
              return(false);
            }
          }
        }
        catch(Exception ex)
        {
          MessageBox.Show(string.Concat("Message [", ex.Message, "]", '\r', ex.StackTrace), "ReplaceHandles", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
          return(false);
        }
        finally
        {
          dupH = null;
        }
      }
      return (true);
    }

    /// <summary>
    ///	Overridden. Does the entity loaded by inserting in sorted array.
    /// </summary>
    public override void Loaded(CADConverter aConverter)
    {
      // Each loaded table is appended to the converter's list, which is created on first use.
      if (aConverter.entsorts == null)
        aConverter.entsorts = new CADCollection<CADSortEntsTable>();
      aConverter.entsorts.Add(this);
      converter = aConverter;
      base.Loaded(aConverter);
    }

    /// <summary>
    ///	Perform sorting.
    /// </summary>
    internal void SortEntitiesByHandle(CADEntityCollection ents)
    {
      List<CADEntity> EntHlp = new List<CADEntity>(HandlesOld.Count);
      List<UInt64> HsHlp = new List<UInt64>(EntHlp.Capacity);
      try
      {
        // The sort runs only after a successful replacement. The restore loop runs either way, so
        // it also undoes any keys changed before a failure.
        if (ReplaceHandles(ents, EntHlp, HsHlp))
        {
          ents.SortByHandle();
        }
        for (int i = 0; i < EntHlp.Count; i++)
          EntHlp[i].sortHandle = HsHlp[i];
      }
      finally
      {
        EntHlp = null;
        HsHlp = null;
      }
    }
  }
}
