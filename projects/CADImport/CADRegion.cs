using System;

namespace CADImport
   {
   /// <summary>
   /// Not implemented class, native ACIS format.
   /// </summary>
   [Serializable]
   public class CADRegion : CADACISEntity
      {
      /// <summary>
      /// Region entity type.
      /// </summary>
      public override EntityType EntType
         {
         get
            {
            // Reports the region type; reading and converting the ACIS data is inherited from
            // CADACISEntity.
            return EntityType.Region;
            }
         }
      /// <summary>
      /// Default class constructor.
      /// </summary>
      public CADRegion()
         : base()
         {
         }
      }
   }
