/*
 * Represents an external reference: a DXF or DWG drawing loaded into its own CADImage from a local
 * path or a web address, whose model layout supplies the box. AddCADImage picks the web or file
 * loader. Either loader builds a DWGImage or a CADImage, loads it and makes its model layout
 * current, dropping the image and returning false on failure. Loaded refreshes the box and copies
 * the host converter's curve subdivision counts. IterateXRef walks the referenced model space
 * using the host's bounds and flags, then puts the referenced converter's settings back.
 */
using System;
using System.IO;
using CADImport.DWG;
using CADImport.TablesModule;
namespace CADImport {
    [System.Serializable]
    public class CADXRef : CADPlotEntity {

        public override void AssignEntity(CADEntity source) {
            base.AssignEntity(source);
            if (source is CADXRef) {
                CADXRef ne= source as CADXRef;
                // The image is shared with the source by reference, not reloaded.
                box = ne.box;
                xrefImage = ne.xrefImage;
                xrefName = ne.xrefName;
                path = ne.path;
            }
        }

        public override EntityType EntType {
            get { return CADImport.EntityType.XRef; }
        }

        public override DRect Box {
            get { return box; }
        }

        public string Path {
            get { return path; }
        }

        public string Name {
            get { return xrefName; }
        }

        public CADImage CADImage {
            get { return xrefImage; }
        }

        public override void Loaded(CADConverter AConverter) {
            base.Loaded(AConverter);
            Converter = AConverter;
            // The box is reset to BadRect, so an xref with no image, or whose image has no model
            // layout, reports a bad rectangle.
            box = DRect.BadRect;
            if (xrefImage != null) {
                CADConverter xc = xrefImage.Converter;
                if (xc.ModelLayout != null)
                    box = xc.ModelLayout.Box;
                // Spline and circle subdivision follow the host converter, so the referenced
                // drawing is tessellated the same way.
                xc.NumberOfPartsInSpline = AConverter.NumberOfPartsInSpline;
                xc.NumberOfPartsInCircle = AConverter.NumberOfPartsInCircle;
            }
        }
        /// <summary>
        /// Keeps only the file name of fileName and joins it to folder with a backslash; for
        /// example, folder "base" with "sub\part.dxf" gives "base\part.dxf".
        /// </summary>
        private string CombinePath(string folder, string fileName) {
            string sec = System.IO.Path.GetFileName(fileName);
            return string.Format("{0}\\{1}", folder, sec);
        }

        public bool AddCADImage(string AFilePath) {
            // Any previous image is dropped first, so a failed load leaves the xref with no image.
            if (xrefImage != null)
                xrefImage = null;
            if (CADConst.IsWebPath(AFilePath))
                return LoadFromWeb(AFilePath);
            else
                return LoadFile(AFilePath);
        }

        protected virtual bool LoadFromWeb(string path) {
            Stream stx = null;
            try {
                // If the address fails as given, it is retried relative to the last loaded file
                // path, and a second null result means failure. An exception while fetching
                // disposes the stream and returns false.
                stx = CADConst.LoadDataFromWeb(path);
                if (stx == null) {
                    path = string.Format("{0}/{1}", CADImage.LastLoadedFilePath, path);
                    stx = CADConst.LoadDataFromWeb(path);
                    if (stx == null)
                        return false;
                }
            } catch {
                CADConst.DisposeObject(stx); stx = null;
                return false;
            }
            try {
                // A load error drops the image and returns false; the finally block disposes the
                // stream.
                try {
                    // The loader is chosen by whether the upper-cased path contains ".DWG"
                    // anywhere; anything else is read as DXF.
                    if (path.ToUpper().IndexOf(".DWG") != -1)
                        xrefImage = new DWGImage();
                    else
                        xrefImage = new CADImage();

                    // Only lower-case extensions are removed, so a name like "plan.DXF" keeps its
                    // extension.
                    xrefName = path.Replace(".dxf", string.Empty).Replace(".dwg", string.Empty);
                    xrefImage.LoadFromStream(stx);
                    xrefImage.CurrentLayout = xrefImage.Converter.ModelLayout;
                } catch (Exception) {
                    CADConst.DisposeObject(xrefImage); xrefImage = null;
                    return false;
                }
            } finally {
                CADConst.DisposeObject(stx); stx = null;
            }
            return true;
        }

        protected virtual bool LoadFile(string path) {
            this.path = path;
            string File;
            // A path that does not exist as given is retried under the last loaded file's folder,
            // using only its file name.
            if (CADImage.LastLoadedFilePath != null && CADImage.LastLoadedFilePath != string.Empty && !System.IO.File.Exists(path)) {
                File = CombinePath(CADImage.LastLoadedFilePath, path);
            } else {
                File = path;
            }
            System.IO.FileInfo FileInfo = null;
            try {
                if (System.IO.File.Exists(File)) {
                    FileInfo = new System.IO.FileInfo(File);
                }
            } catch (Exception) {
                return false;
            }
            // A missing resolved file returns false here, because FileInfo is created only for a
            // file that exists.
            if (!System.IO.File.Exists(File)) {
                if (FileInfo == null) {
                    return false;
                }
                File = FileInfo.Name;
                if (!System.IO.File.Exists(File)) {
                    return false;
                }
            }
            try {
                // Only the .DXF and .DWG extensions, compared in upper case, produce an image; any
                // other extension returns false below.
                if (FileInfo.Extension.ToUpper() == ".DXF") {
                    xrefImage = new CADImage();
                }
                if (FileInfo.Extension.ToUpper() == ".DWG") {
                    xrefImage = new CADImport.DWG.DWGImage();
                }
            } catch (Exception) { CADConst.DisposeObject(xrefImage); xrefImage = null; }
            if (xrefImage == null) {
                return false;
            }
            // The referenced image is set to load without margins before LoadFromFile runs.
            xrefImage.IsWithoutMargins = true;
            try {
                string fullName = FileInfo.FullName;
            } catch { return false; }
            try {
                xrefImage.LoadFromFile(File);
                xrefImage.CurrentLayout = xrefImage.Converter.ModelLayout;
            } catch (Exception) {
                CADConst.DisposeObject(xrefImage); xrefImage = null;
                return false;
            }

            // The name is taken from the file name alone, with lower-case extensions removed.
            xrefName = FileInfo.Name.Replace(".dxf", string.Empty).Replace(".dwg", string.Empty);
            return true;
        }

        internal override void IterateXRef(CADConverter converter, CADEntityProc convProc, CADEntityProc proc) {
            CADIterate cadIterator;
            bool saveAutoInsert, ViewPortCut;
            bool saveViewPortCut = false;
            // Nothing is walked while the host converter is still loading.
            if (converter.isLoading) {
                return;
            }
            // base.asw runs first, and the referenced model space is walked after it.
            base.asw(converter, convProc, proc);
            if (xrefImage != null) {
                // The host's iteration parameters are cloned here and passed with the converter to
                // CADConst.abk after the walk. The local names do not match their contents:
                // saveViewPortCut holds PaperSpace, saveAutoInsert holds ViewPortCut and
                // ViewPortCut holds AutoInsert. Each one is written back to the setting it was
                // read from.
                cadIterator = (CADIterate)converter.Params.Clone();
                saveViewPortCut = xrefImage.Converter.PaperSpace;
                DRect al = xrefImage.Converter.boundsRect;
                saveAutoInsert = xrefImage.Converter.ViewPortCut;
                ViewPortCut = xrefImage.Converter.AutoInsert;
                xrefImage.Converter.PaperSpace = false;
                xrefImage.Converter.boundsRect = converter.boundsRect;
                xrefImage.Converter.viewPortCut = converter.ViewPortCut;
                xrefImage.Converter.AutoInsert = converter.AutoInsert;
                // The host converter drives this walk, while the referenced converter is set to
                // model space with the host's bounds, viewport cut and auto-insert.
                xrefImage.Converter.ModelLayout.PaperSpaceBlock.Iterate(converter, convProc, proc);
                CADConst.abk(converter, cadIterator);
                xrefImage.Converter.PaperSpace = saveViewPortCut;
                xrefImage.Converter.boundsRect = al;
                xrefImage.Converter.viewPortCut = saveAutoInsert;
                xrefImage.Converter.AutoInsert = ViewPortCut;
                // When an image is present, the callback receives the xref itself after its
                // referenced entities have been walked.
                if (proc != null) {
                    proc.Invoke(this);
                }
            }
        }
        public override void Dispose() {
            CADConst.DisposeObject(xrefImage); xrefImage = null;
            xrefName = null;
            path = null;
        }

        private DRect box;
        internal CADImage xrefImage;
        internal string xrefName;
        private string path;
    }
}
