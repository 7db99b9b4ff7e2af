using System;
using System.Collections;

namespace CADImport
   {
   /// <summary>
   /// Class, which contains any imported CAD entities, that's
   /// cannot be converted because of any deffects.
   /// </summary>
   [Serializable]
   public class CADProxy : CADPenLine
      {
      /// <summary>
      /// Recomputed by Loaded as the union of visible children. It stays BadRect when none are
      /// visible.
      /// </summary>
      private DRect box;
      private CADEntityCollection entities;
      private ArrayList subEntitiesProps;

      /// <summary>
      /// Clear entities collection.
      /// </summary>
      public override void Dispose()
         {
         CADConst.DisposeObject(entities);
         entities = null;
         if (subEntitiesProps != null)
            subEntitiesProps.Clear();
         subEntitiesProps = null;
         base.Dispose();
         }

      /// <summary>
      /// Links to collection of raw objects for CADImport assembly only.
      /// </summary>
      public override CADEntityCollection Entities
         {
         get
            {
            return entities;
            }
         }

      /// <summary>
      /// Returns system properties of the dwg sub-entities.
      /// </summary>
      public ArrayList SubEntitiesProps
         {
         get
            {
            return subEntitiesProps;
            }
         }

      /// <summary>
      /// Adds the entity information to Entities collection.
      /// </summary>
      /// <param name="E">
      /// Untranslatable entity data.
      /// </param>
      /// <returns>
      /// False if the entity cannot be added.
      /// </returns>
      public override bool AddEntity(CADEntity E)
         {
         entities.Add(E);
         // False only if the collection is still empty after Add.
         return entities.Count > 0;
         }

      /// <summary>
      /// Default class constructor.
      /// </summary>
      public CADProxy()
         : base()
         {
         entities = new CADEntityCollection();
         subEntitiesProps = new ArrayList();
         }

      /// <summary>
      /// Gets or sets proxy canvas rectangle, for
      /// internal use only.
      /// </summary>
      public override DRect Box
         {
         get
            {
            return box;
            }
         set
            {
            box = value;
            }
         }

      /// <summary>
      /// Gets count of internal DWG entities for which
      /// CAD.NET hadn't obtained appropriate constructors.
      /// </summary>
      public override int Count
         {
         get
            {
            return entities.Count;
            }
         }

      /// <summary>
      /// Proxy entity type.
      /// </summary>
      public override EntityType EntType
         {
         get
            {
            return EntityType.Proxy;
            }
         }

      internal override void Traverse(CADConverter cadConverter, CADEntityProc proc1, CADEntityProc proc2)
         {
         // The count is taken once. The walk stops between children as soon as the converter is
         // busy.
         int FCount = Count;
         for (int i = 0; i < FCount; ++i)
            {
            if (cadConverter.isBusy)
               return;
            this.Entities[i].Traverse(cadConverter, proc1, proc2);
            } // for i
         }

      /// <summary>
      /// Execute method, which can be overriden, only after all entity
      /// creation actions will be done.
      /// </summary>
      /// <param name="AConverter">
      /// Converter used to acces different objects.
      /// </param>
      public override void Loaded(CADConverter AConverter)
         {
         base.Loaded(AConverter);
         // Reset after base.Loaded, so the result reflects only visible children's boxes.
         box = DRect.BadRect;
         for (int index = 0, i = Count; index < i; ++index)
            {
            if (entities[index].Visibility)
               box.Union(Entities[index].Box);
            }
         }
      }
   }
