using System;

namespace CADImport
   {
   /// <summary>
   /// Not implemented class, native ACIS format.
   /// </summary>
   [Serializable]
   public class CAD3DSolid : CADACISEntity
      {
      /// <summary>
      /// 3D Solid entity type.
      /// </summary>
      public override EntityType EntType
         {
         get
            {
            // Reports the 3D solid type; reading and converting the ACIS data is inherited from
            // CADACISEntity.
            return EntityType._3DSolid;
            }
         }
      /// <summary>
      /// Default class constructor.
      /// </summary>
      public CAD3DSolid()
         : base()
         {
         }
      }
   }
