using CADImport;
using System.IO;



namespace App.Dxf
{
    internal class ImageDataState : EntityState
    {

        private MemoryStream imageData;

        public ImageDataState()
        {
            // Each instance gets its own buffer, which starts empty.
            this.imageData = new MemoryStream();
        }
    }
}
