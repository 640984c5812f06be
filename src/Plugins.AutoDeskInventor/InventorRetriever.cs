using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoDeskInventor;

/// <summary>
/// Autodesk Inventor document retriever.
/// </summary>
/// <seealso cref="ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking.DocumentRetreiverBase" />
[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.CacheByApplicationName)]
public class InventorRetriever : DocumentRetreiverBase
{
    #region [ Fields ]

    private const uint ComErrorCode = 2147549450u;

    private readonly Dictionary<string, DocumentInfo> documentCache = new Dictionary<string, DocumentInfo>();

    #endregion

    #region [ Methods ]

    /// <summary>
    /// Checks for process.
    /// </summary>
    /// <param name="application">The application.</param>
    /// <returns>
    /// Returns true if is the expected process.
    /// </returns>
    protected override bool CheckForProcess(ApplicationInfo application) => string.Equals(application.ProcessName, "Inventor", StringComparison.InvariantCultureIgnoreCase);

    /// <summary>
    /// Gets the document information, from the cache while Inventor is busy with a call.
    /// </summary>
    protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
    {
        try
        {
            return documentCache[application.ProcessName] = RetrieveSingleDocumentInternal();
        }
        catch (COMException ex)
        {
            return (uint)ex.ErrorCode == ComErrorCode ? documentCache.GetValueOrDefault(application.ProcessName) : null;
        }
    }

    /// <summary>
    /// Retrieves the single document internal.
    /// </summary>
    /// <returns>
    /// Returns the document information from the Inventor automation APIs.
    /// </returns>
    private DocumentInfo RetrieveSingleDocumentInternal()
    {
        DocumentInfo documentInfo = null;
        object automationSession = null;

        try
        {
            automationSession = MarshalEx.GetActiveObject("Inventor.Application");

            dynamic automationSessionWrapper = new ReflectionDynamicWrapper(automationSession);
            dynamic automationDocument = new ReflectionDynamicWrapper(automationSessionWrapper.ActiveDocument);
            dynamic documentPath = automationDocument.FullFileName;

            if (string.IsNullOrEmpty(documentPath))
            {
                return null;
            }

            documentInfo = new DocumentInfo
            {
                DocumentGroupName = Path.GetDirectoryName(documentPath),
                DocumentName = documentPath,
                DocumentType = "Inventor"
            };
        }
        finally
        {
            if (automationSession != null)
            {
                Marshal.ReleaseComObject(automationSession);
            }
        }

        return documentInfo;
    }
    #endregion
}
