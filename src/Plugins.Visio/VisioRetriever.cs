using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.Visio
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.PerTitle)]
    public class VisioRetriever : DocumentRetreiverBase
    {
        private const uint RpcCallErrorCode = 0x8001000A;

        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return string.Equals(application.ProcessName, @"visio.exe", StringComparison.OrdinalIgnoreCase);
        }

        readonly Dictionary<string, DocumentInfo> _documentCache = new Dictionary<string, DocumentInfo>();

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            var key = application.WindowTitle ?? string.Empty;
            try
            {
                return _documentCache[key] = GetCurrentVisioDocument();
            }
            catch (COMException ex)
            {
                // Visio busy with a call: answer from the cache; otherwise it is not running
                return (uint)ex.ErrorCode == RpcCallErrorCode ? _documentCache.GetValueOrDefault(key) : null;
            }
        }

        private DocumentInfo GetCurrentVisioDocument()
        {
            dynamic visio = null;
            try
            {
                // accessing a visio application
                visio = MarshalEx.GetActiveObject("Visio.Application");
                dynamic document = ReflectionDynamicWrapperExtension.AsDynamic(visio).ActiveDocument;
                dynamic file = ReflectionDynamicWrapperExtension.AsDynamic(document).Name;
                if (string.IsNullOrEmpty(file))
                    return null;
                var info = new DocumentInfo();
                info.DocumentGroupName = Path.GetDirectoryName(file);
                info.DocumentName = file;
                info.DocumentType = @"Visio Spreadsheet";
                return info;
            }
            finally
            {
                if (visio != null)
                {
                    Marshal.ReleaseComObject(visio);
                }
            }
        }
    }

}
