/*
 * Builds a plain-text support report (user and hardware identifiers, OS, CPU and RAM details,
 * package versions, engine DLL versions and installed voices) and can bundle it with settings
 * files into a zip on the desktop. SaveSupportInformationsToDesktopAsync writes the report into a
 * staging folder under the common application-data folder. It then calls SaveSettingsToFile for
 * every setting scope into that same folder and zips the folder. AboutSettingsInfoAsync assembles
 * the report by calling the private helpers in a fixed order, each returning a block of lines.
 * Apart from its injected dependencies, the service keeps no state between calls.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Zaltaria.Prodigi.Common.Wrappers.Storage;
using Zaltaria.Prodigi.Common.Wrappers.Storage.Enums;
using Zaltaria.Prodigi.Common.Wrappers.Systems;
using Zaltaria.Prodigi.Launcher.Mappers;
using Zaltaria.Prodigi.Launcher.Service.Repositories;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.Launcher.Service;

public sealed class SettingsExportService : ExportServiceBase, ISettingsExportService
{
    /// <summary>
    /// Dependencies are only stored here; the licence client supplies identity, subscription and
    /// authorized-application data, and the other repositories supply installed packages, DLLs and
    /// voices.
    /// </summary>
    private readonly IProdigiLicenseAuthServiceClient _licenseAuthServiceClient;
    private readonly IOperatingSystemInformationController _operatingSystemInformationController;
    private readonly IPackageManagerService _packageManagerService;
    private readonly IDLLRepository _dllRepository;
    private readonly ITtsSettingsRepository _ttsSettingsRepository;
    private readonly ILocalApplicationData _localApplicationData;

    public SettingsExportService(IProdigiLicenseAuthServiceClient licenseAuthServiceClient,
        IOperatingSystemInformationController operatingSystemInformationController,
        IPackageManagerService packageManagerService,
        IDLLRepository dllRepository,
        ITtsSettingsRepository ttsSettingsRepository,
        ILocalApplicationData localApplicationData)
    {
        _licenseAuthServiceClient = licenseAuthServiceClient;
        _operatingSystemInformationController = operatingSystemInformationController;
        _packageManagerService = packageManagerService;
        _dllRepository = dllRepository;
        _ttsSettingsRepository = ttsSettingsRepository;
        _localApplicationData = localApplicationData;
    }

    /// <summary>
    /// Saves the different support information to the current user's Desktop as different files within a zip archive.
    /// </summary>
    /// <returns>returns this operation's success</returns>
    public async Task<bool> SaveSupportInformationsToDesktopAsync()
    {
        // The staging path combined below and the folder created by CreateFolderAsync use the same
        // lookup string, so both must change together or files would be written to a folder that
        // was never created.
        var commonfolder = _localApplicationData.GetFolderPath(FolderType.Common);
        var zipPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
            StringLookup.Get(-955572300));
        var folder = Path.Combine(commonfolder, StringLookup.Get(-955572337));
        // This runs outside the try block, so a failure while creating the folder reaches the
        // caller instead of producing false.
        await _localApplicationData.CreateFolderAsync(StringLookup.Get(-955572337), FolderType.Common);

        try
        {
            // Either result may be null: the licence is guarded by IfNotNull and the session by
            // null-conditional access below.
            var license = await _licenseAuthServiceClient.GetCurrentSubscriptionAsync();
            var userSession = await _licenseAuthServiceClient.GetLastUserSessionAsync();
            var about = await AboutSettingsInfoAsync();

            // The current local time is formatted into the file name between a fixed prefix and
            // suffix, so runs at different times write differently named report files.
            var filePath = Path.Combine(folder,
                $"{StringLookup.Get(-955572326)}{DateTime.Now.ToString(StringLookup.Get(-955572241))}{StringLookup.Get(-955572284)}");
            // The builder starts with the full about report, so the subscription and email lines
            // end up after it.
            var licensePackage = new StringBuilder(about);
            license.IfNotNull(_ =>
            {
                licensePackage.AppendLine($"{StringLookup.Get(-955573023)}{StringLookup.Get(-955572996)}{license?.EntitlementId.ToString()}");
            });

            // The email line is added only when the session, its user information and the email
            // are all non-null.
            var email = userSession?.UserInformation?.Email;
            if (email != null)
            {
                licensePackage.AppendLine($"{StringLookup.Get(-955572277)}{StringLookup.Get(-955572996)}{email}");
            }

            await File.WriteAllTextAsync(filePath, licensePackage.ToString());

            // Every scope writes into the staging folder, so all of them are included in the
            // archive created below.
            foreach (var scope in SettingScope.ALL_SCOPES)
            {
                SaveSettingsToFile(scope, folder);
            }

            // File.Delete does nothing when the file is absent, and removing an earlier archive is
            // required because ZipFile.CreateFromDirectory throws if the destination already
            // exists.
            File.Delete(zipPath);
            ZipFile.CreateFromDirectory(folder, zipPath);

            return true;
        }
        catch (Exception ex)
        {
            // Any exception from the service calls, file writes or zipping is logged to file and
            // turned into false; the staging folder is left as it is.
            NLogger.Error(StringLookup.Get(-955572261), ex,
                NLogger.LogDestination.File, StringLookup.Get(-955572635), 97);
            return false;
        }

    }

    /// <summary>
    /// Generates a report about the user, the system and the installed packages.
    /// </summary>
    /// <returns>returns the report</returns>
    public async Task<string> AboutSettingsInfoAsync()
    {
        var about = new StringBuilder();

        // If no session exists, the user ID interpolates as empty text, so the line is still
        // written with a blank value.
        var hardwareId = await _licenseAuthServiceClient.GetHardwareIdAsync();
        var userSession = await _licenseAuthServiceClient.GetLastUserSessionAsync();
        about.AppendLine($"{StringLookup.Get(-955573025)}{StringLookup.Get(-955572448)}{userSession?.UserInformation?.Id}");
        about.AppendLine($"{StringLookup.Get(-955572439)}{StringLookup.Get(-955572448)}{hardwareId}");

        var osInfo = _operatingSystemInformationController.GetOperatingSystemInfo();
        var cpuInfo = _operatingSystemInformationController.GetCPUInfo();
        var ramInfo = _operatingSystemInformationController.GetRAMInfo();

        about.AppendLine($"{StringLookup.Get(-955572474)}{StringLookup.Get(-955572996)}{osInfo.ToString()}");
        about.AppendLine($"{StringLookup.Get(-955572472)}{StringLookup.Get(-955572996)}{cpuInfo.ToString()}");
        // RAM information uses the ToString(bool) overload with true, unlike the OS and CPU lines.
        about.AppendLine($"{StringLookup.Get(-955572453)}{StringLookup.Get(-955572996)}{ramInfo.ToString(true)}");

        about.AppendLine(StringLookup.Get(-955572374));
        // Each section follows a heading line; the version block is trimmed, so AppendLine adds
        // exactly one line break after it.
        about.AppendLine(await GetVersionInfoAsync());

        about.AppendLine(await GetTtsEngineInfoAsync());

        about.AppendLine(StringLookup.Get(-955572402));
        about.AppendLine(GetInstalledTTSVoicesToString());

        return about.ToString();
    }

    /// <summary>
    /// Loads the product version informations generates a report.
    /// </summary>
    private async Task<string> GetVersionInfoAsync()
    {
        // A package with the first prefix is reported only if its name appears among the
        // applications the licence service authorizes, while a package with the second prefix is
        // reported whether authorized or not.
        var installedPackages = await _licenseAuthServiceClient.GetAuthorizedApplicationsAsync();
        var productNames = installedPackages.Select(p => p.PackageName);
        var optionalPackages = _packageManagerService.GetProdigiPackages(p =>
        (p.Name.StartsWith(StringLookup.Get(-955571708))
        && productNames.Contains(p.Name)) || p.Name.StartsWith(StringLookup.Get(-955573052)));

        var aboutText = new StringBuilder();
        foreach (var package in optionalPackages)
        {
            if (package != null)
            {
                // Null packages and packages the mapper cannot turn into info are skipped without
                // any line.
                var packageInfo = VersionMapper.GetPackageInfo(package);
                if (packageInfo != null)
                {
                    aboutText.AppendLine(packageInfo.DisplayString);
                }
            }
        }

        return aboutText.ToString().Trim();
    }

    /// <summary>
    /// Loads the installed dll version informations and generates a report.
    /// </summary>
    private async Task<string> GetTtsEngineInfoAsync()
    {
        var aboutText = new StringBuilder();
        var installedDLLs = await _dllRepository.GetInstalledDLLsAsync();

        foreach (var installedDLL in installedDLLs)
        {
            // The DLL variant is compared with two lookup strings to pick the TTS or OCR version
            // resource, and any other variant maps to an empty ReadableString.
            var versionString = installedDLL.Variant switch
            {
                var variant when variant == StringLookup.Get(-955572397) => ReadableString.Format(Zaltaria.Resources.Common.about_tts_version, (ReadableString)installedDLL.VersionString),
                var variant when variant == StringLookup.Get(-955572315) => ReadableString.Format(Zaltaria.Resources.Common.about_ocr_version, (ReadableString)installedDLL.VersionString),
                _ => (ReadableString)string.Empty,
            };

            if (versionString is not null)
            {
                aboutText.AppendLine(versionString.DisplayString);
            }
        }

        // Unlike the version block this result is not trimmed, so its trailing line break plus the
        // caller's AppendLine leave a blank line before the next heading.
        return aboutText.ToString();
    }

    /// <summary>
    /// Loads installed voices(dll) and generates a report.
    /// </summary>
    private string GetInstalledTTSVoicesToString()
    {
        var installedTTSVoicesString = new StringBuilder();
        var installedTTSVoices = _ttsSettingsRepository.GetInstalledTtsVoices();

        foreach (var installedTTSVoice in installedTTSVoices)
        {
            // Each voice becomes one line: its variant, the same separator used for the ID lines,
            // then its version string.
            installedTTSVoicesString.AppendLine($"{installedTTSVoice.Variant}{StringLookup.Get(-955572448)}{installedTTSVoice.VersionString}");
        }

        return installedTTSVoicesString.ToString();
    }
}
