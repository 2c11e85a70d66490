using System;
using System.IO;
using System.Drawing;
using Autodesk.Revit.DB;
using System.Windows.Forms;

namespace InsolationAnalysis
{
    /// <summary>
    /// Builds the image export options used to save the view into the project, and estimates the
    /// output image size for the dialog by doing a small test export.
    /// </summary>
    public class SaveImageToProjectMgr
    {
        private ImageExportOptions m_ImageExportOptions = null;
        /// <summary>
        /// Last calculate pixel size for screen resolution
        /// </summary>
        private int m_LastPixelSize;
        /// <summary>
        /// Used for cache
        /// </summary>
        private ImageSizeInfo m_LastImageSizeInfoForScreen;
        /// <summary>
        /// Used for cache
        /// </summary>
        private ImageSizeInfo m_LastImageSizeInfoForPrinter;
        /// <summary>
        /// Prefix for Image Name
        /// </summary>
        private string m_ImageNamePrefix = InsolationAnalysis.Properties.Resources.ImagePrefix;

        /// <summary>
        /// constructor of SaveImageToProjectMgr
        /// </summary>
        public SaveImageToProjectMgr()
        {
            m_ImageExportOptions = new ImageExportOptions();

            // Only the visible region of the current view is exported, and both shaded and
            // hidden-line views are written as PNG.
            m_ImageExportOptions.ShouldCreateWebSite = false;
            m_ImageExportOptions.ExportRange = ExportRange.VisibleRegionOfCurrentView;
            m_ImageExportOptions.ShadowViewsFileType = ImageFileType.PNG;
            m_ImageExportOptions.HLRandWFViewsFileType = ImageFileType.PNG;
        }

        /// <summary>
        /// Set image resolution
        /// </summary>
        /// <param name="imageResolution">Image Resolution</param>
        public void SetResolutionAsPrinterOption(ImageResolution imageResolution)
        {
            // Printer mode uses 100 percent zoom, so the chosen DPI alone sets the output size.
            m_ImageExportOptions.ZoomType = ZoomFitType.Zoom;
            m_ImageExportOptions.Zoom = 100;
            m_ImageExportOptions.ImageResolution = imageResolution;
        }

        /// <summary>
        /// Set image resolution
        /// </summary>
        public void SetResolutionAsScreenOption(int viewWidth, int viewHeight)
        {
            // Screen mode fits the image to a pixel size, set below from the longer side of the
            // view.
            m_ImageExportOptions.ZoomType = ZoomFitType.FitToPage;
            m_ImageExportOptions.Zoom = 1;

            // FitDirection is relevant to PixelSize
            // PixelSize is the longer side of Width and Height
            // FitDirection is whether PixelSize is vertical or horizontal
            if (viewWidth > viewHeight)
            {
                m_ImageExportOptions.PixelSize = viewWidth;
                m_ImageExportOptions.FitDirection = FitDirectionType.Horizontal;
            }
            else
            {
                m_ImageExportOptions.PixelSize = viewHeight;
                m_ImageExportOptions.FitDirection = FitDirectionType.Vertical;
            }

        }
		
        /// <summary>
        /// Confirm Image configuration, and save to project
        /// </summary>
        /// <param name="doc">Document info</param>
        public void SaveToProject(Document doc)
        {
            FormSaveImageToProject form = new FormSaveImageToProject(doc, this);

            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK )
            {
                // The name and options are checked again after the dialog, and the save itself
                // runs later in the external event handler.
                if (ImageExportOptions.IsValidForSaveToProjectAsImage(ImageExportOptions, doc))
                {
                    Singleton<InsolationAnalysisModel>.GetInstance().ExternalEventMgr.Raise(
                                                    ExternalEventTaskType.SaveImageToProject,
                                                    doc, ImageExportOptions);
                }
            }
        }

        /// <summary>
        /// Image Export option
        /// </summary>
        public ImageExportOptions ImageExportOptions
        {
            get
            {
                return m_ImageExportOptions;
            }
        }
        /// <summary>
        /// Get an valid view name belonged to doc
        /// </summary>
        public string GetValidImageViewName(Document doc)
        {
            int suffix = 1;
            // Tries prefix_1, prefix_2 and so on, and keeps the first name the document accepts.
            // If prefix_1 and prefix_2 are taken, the result is prefix_3.
            m_ImageExportOptions.ViewName = m_ImageNamePrefix + "_" + suffix.ToString();
            while (!ImageExportOptions.IsValidForSaveToProjectAsImage(m_ImageExportOptions, doc))
            {
                ++suffix;
                m_ImageExportOptions.ViewName = m_ImageNamePrefix + "_" + suffix.ToString();
            }
            return m_ImageExportOptions.ViewName;
        }

        /// <summary>
        /// Check whether the imageViewName in the document invalid.
        /// </summary>
        public bool IsValidImageViewName(Document doc, string imageViewName)
        {
            // This leaves the checked name in the shared options, so it becomes the name used by a
            // later save.
            m_ImageExportOptions.ViewName = imageViewName;
            return ImageExportOptions.IsValidForSaveToProjectAsImage(m_ImageExportOptions, doc);
        }

        /// <summary>
        /// Get the estimated total image size information
        /// </summary>
        public bool GetImageSizeInfo(Document doc, out ImageSizeInfo imageSizeInfo)
        {
            imageSizeInfo = new ImageSizeInfo();
            double printerZoomRatioPercentFactor = 1;
            // Scale from the 72 DPI printer cache to the chosen DPI. Width and height scale by the
            // factor and byte size by its square. A cached 1000x500 becomes 4000x2000 at 300 DPI,
            // with 16 times the bytes.
            if (m_ImageExportOptions.ImageResolution == ImageResolution.DPI_150)
            {
                printerZoomRatioPercentFactor = 2;
            }
            else if (m_ImageExportOptions.ImageResolution == ImageResolution.DPI_300)
            {
                printerZoomRatioPercentFactor = 4;
            }
            else if (m_ImageExportOptions.ImageResolution == ImageResolution.DPI_600)
            {
                printerZoomRatioPercentFactor = 8;
            }

            if (m_ImageExportOptions.ZoomType == ZoomFitType.FitToPage)
            {
                // cache for FitToPage
                if (m_LastPixelSize == m_ImageExportOptions.PixelSize)
                {
                    imageSizeInfo = m_LastImageSizeInfoForScreen;
                    return true;
                }
            }
            else
            {
                // cache for Zoom
                if (null != m_LastImageSizeInfoForPrinter)
                {
                    imageSizeInfo.Width = (int)(m_LastImageSizeInfoForPrinter.Width * printerZoomRatioPercentFactor);
                    imageSizeInfo.Height = (int)(m_LastImageSizeInfoForPrinter.Height * printerZoomRatioPercentFactor);
                    imageSizeInfo.UnCompressedImageSize = (ulong)Math.Round(m_LastImageSizeInfoForPrinter.UnCompressedImageSize * printerZoomRatioPercentFactor * printerZoomRatioPercentFactor);
                    return true;
                }
            }

            int factor = 1;// Used for resolution based image estimation

            // The detail setting is easy to see how it works when FitToPage, but Zoom is a little complex.
            // In order to estimate the detail setting, I have to export an Image to check the final size.
            int lastPixelSize = 0;
            int lastZoom = m_ImageExportOptions.Zoom;
            ImageResolution lastResolution = m_ImageExportOptions.ImageResolution;
            // The test export is kept small: zoom 2 percent at 72 DPI, scaled back up by 100/2 =
            // 50. The chosen zoom and resolution are put back after the export.
            if (m_ImageExportOptions.ZoomType == ZoomFitType.Zoom)
            {
                m_ImageExportOptions.Zoom = 2;
                factor = 100 / m_ImageExportOptions.Zoom;
                m_ImageExportOptions.ImageResolution = ImageResolution.DPI_72;
            }
            else
            {
                // Screen test: export at half the pixel size, then double the measured width and
                // height. The requested pixel size is put back after the export.
                m_ImageExportOptions.Zoom = 1;
                lastPixelSize = m_ImageExportOptions.PixelSize;
                m_ImageExportOptions.PixelSize = m_ImageExportOptions.PixelSize / 2;
                factor = 2;
            }

            m_ImageExportOptions.FilePath = Path.GetTempPath() + "InsolationTempImage.PNG";

            // The old temp file is removed first, so a file found after export really comes from
            // this export.
            if (File.Exists(m_ImageExportOptions.FilePath))
            {
                File.Delete(m_ImageExportOptions.FilePath);
            }

            doc.ExportImage(m_ImageExportOptions);
            if (m_ImageExportOptions.ZoomType == ZoomFitType.Zoom)
            {
                m_ImageExportOptions.Zoom = lastZoom;
                m_ImageExportOptions.ImageResolution = lastResolution;
            }
            else
            {
                m_ImageExportOptions.PixelSize = lastPixelSize;
            }
            bool handled = false;
            if (File.Exists(m_ImageExportOptions.FilePath))
            {
                try
                {
                    System.Drawing.Image image = System.Drawing.Image.FromFile(m_ImageExportOptions.FilePath);
                    imageSizeInfo.Width = image.Width * factor;
                    imageSizeInfo.Height = image.Height * factor;
                    // Estimated size in KB assumes 3 bytes per pixel. A 500x250 test image with
                    // factor 2 gives 500*250*3*4/1024, about 1465 KB.
                    imageSizeInfo.UnCompressedImageSize = (ulong)Math.Round((double)image.Width * image.Height * 3 * factor * factor / 1024.0);

                    // Set cacheing information
                    if (m_ImageExportOptions.ZoomType == ZoomFitType.Zoom)
                    {
                        // The cache keeps the 72 DPI size; the estimate is scaled to the chosen
                        // DPI as on a cached call.
                        m_LastImageSizeInfoForPrinter = imageSizeInfo;
                        imageSizeInfo = new ImageSizeInfo();
                        imageSizeInfo.Width = (int)(m_LastImageSizeInfoForPrinter.Width * printerZoomRatioPercentFactor);
                        imageSizeInfo.Height = (int)(m_LastImageSizeInfoForPrinter.Height * printerZoomRatioPercentFactor);
                        imageSizeInfo.UnCompressedImageSize = (ulong)Math.Round(m_LastImageSizeInfoForPrinter.UnCompressedImageSize * printerZoomRatioPercentFactor * printerZoomRatioPercentFactor);
                    }
                    else
                    {
                        // Stores the requested size, not the halved one, so the next call with the
                        // same size hits the cache.
                        m_LastPixelSize = lastPixelSize;
                        m_LastImageSizeInfoForScreen = imageSizeInfo;
                    }

                    image.Dispose();
                    handled = true;
                }
                finally
                {
                    // The temp file is deleted even if reading the image throws.
                    File.Delete(m_ImageExportOptions.FilePath);
                }
            }
            // False when the export produced no file, and the out value then holds an empty
            // ImageSizeInfo.
            return handled;
        }

        /// <summary>
        /// Reset Cache
        /// </summary>
        public void ResetCache()
        {
            // Clears both caches, so the next estimate does a fresh test export.
            m_LastPixelSize = 0;
            m_LastImageSizeInfoForScreen = null;
            m_LastImageSizeInfoForPrinter = null;
        }
    }
}
