/*
 * Keeps a jump-list retriever's enabled flag in step with the "customtitle.enable" setting by
 * applying the current snapshot and then every later change. On construction it also moves a rules
 * file from the data directory's Plugins/CustomTitle folder to the title retriever's local rules
 * path, and writes the default rules there if no file exists yet. File errors are logged rather
 * than thrown. Dispose ends the subscription and disposes the title retriever.
 */
using System;
using System.IO;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;

namespace Plugins.CustomTitle;

[Plugin]
public class CustomTitlePlugin : IDisposable
{
    private readonly CustomTitleRetreiver _customTitleRetreiver;
    private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
    private readonly IDisposable _subscription;

    public CustomTitlePlugin(
        GlobalAppSettings appSettings,
        JumpListRecentFileRetriever jumpListRecentFileRetriever,
        CustomTitleRetreiver customTitleRetreiver)
    {
        // Must be assigned before the first ApplySettings call, which uses it.
        _jumpListRecentFileRetriever = jumpListRecentFileRetriever;
        ApplySettings(appSettings.GetSnapshot());
        this._subscription = appSettings.SafeSubscribe((IGlobalAppSettingsSnapshot snapshot) => this.ApplySettings(snapshot));
        _customTitleRetreiver = customTitleRetreiver;
        var manictimeAppDataDir = Path.Combine(appSettings.GetSnapshot().DataDir(), "Plugins", "CustomTitle");
        MigrateOldSettings(Path.Combine(manictimeAppDataDir, AppCommon.FileNames.BoxFileName), _customTitleRetreiver.GetLocalRulesFilePath());
        CreateInitialSettingsFileIfNeeded(_customTitleRetreiver.GetLocalRulesFilePath());
    }

    private void ApplySettings(IGlobalAppSettingsSnapshot snapshot)
    {
        // A missing or null setting yields false through GetValueOrDefault, so the retriever stays
        // disabled.
        var enableSetting = snapshot.Get<bool?>("customtitle.enable");
        _jumpListRecentFileRetriever.SetIsEnabled(enableSetting.GetValueOrDefault());
    }

    private void MigrateOldSettings(string oldFilePath, string newFilePath)
    {
        try
        {
            if (!File.Exists(oldFilePath))
                return;

            // an old file holding only the default rules is not worth keeping
            if (File.ReadAllText(oldFilePath) == Resource.DefaultRules)
            {
                File.Delete(oldFilePath);
                return;
            }

            if (File.Exists(newFilePath))
            {
                // keep a customised new file as it is
                if (File.ReadAllText(newFilePath) != Resource.DefaultRules)
                    return;

                // replace the new file if it is the default file
                File.Delete(newFilePath);
                // The default file is deleted first because File.Move without an overwrite flag
                // fails when the destination exists.
                File.Move(oldFilePath, newFilePath);
            }
            else
            {
                // File.Move needs the target directory to exist already.
                CreateParentDirectory(newFilePath);
                File.Move(oldFilePath, newFilePath);
            }
        }
        catch (Exception exception)
        {
            // Construction continues after a failure, and steps completed before it are not
            // undone.
            ApplicationLog.WriteError(exception);
        }
    }

    private void CreateInitialSettingsFileIfNeeded(string path)
    {
        try
        {
            if (!File.Exists(path))
            {
                CreateParentDirectory(path);
                File.WriteAllText(path, Resource.DefaultRules);
                ApplicationLog.WriteInfo("Created default custom title rules file {0}", path);
            }
        }
        catch (Exception exception)
        {
            ApplicationLog.WriteError(exception);
        }
    }

    private static void CreateParentDirectory(string path)
    {
        var dir = Path.GetDirectoryName(path);
        // GetDirectoryName returns null for a root path, and then nothing is created.
        if (dir != null)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }
    }

    public void Dispose()
    {
        _subscription.Dispose();
        _customTitleRetreiver.Dispose();
    }
}
