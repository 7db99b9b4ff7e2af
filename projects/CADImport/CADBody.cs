using System;

namespace CADImport
   {
   /// <summary>
   /// Not implemented class, native ACIS format.
   /// </summary>
   [Serializable]
   public class CADBody : CADACISEntity
      {
      /// <summary>
      /// Raw body entity type.
      /// </summary>
      public override EntityType EntType
         {
         get
            {
            // Reports the body type; reading and converting the ACIS data is inherited from
            // CADACISEntity.
            return EntityType.Body;
            }
         }
      /// <summary>
      /// Default class constructor.
      /// </summary>
      public CADBody()
         : base()
         {
         }
      }
   }
