/*
 * Finds new crash logs reported by the operating system, stores each in the crash log repository
 * and as a text file in the logs folder, then publishes an event when any were added. It also
 * packs logs, database files and settings into a zip and sends it by email. The constructor
 * subscribes the check to EntryWrittenEvent, while the public CheckForCrashLogs runs it with
 * includeAllLogs false. SendLogsEmailAsync calls ExportLogsAsync first, then reads, sends and
 * deletes the zip it made; both pick the zip name from the same NLogger constants using
 * includeAllLogs.
 */
using Zaltaria.Prodigi.Common.Helpers;
using Zaltaria.Prodigi.Common.Models.Persistence;
using Zaltaria.Prodigi.Common.Wrappers.Storage;
using Zaltaria.Prodigi.Common.Wrappers.Storage.Enums;
using Zaltaria.Prodigi.Common.Wrappers.Systems;
using Zaltaria.Prodigi.Launcher.Service;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.Launcher.Service.Repositories;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.Events;
using Zaltaria.Prodigi.ProdigiCommon.Events.Systems;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Microsoft.Graph.Models;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

public sealed class CrashLogService : ExportServiceBase, ILogsService
{
	/// <summary>
	/// Subfolder of the logs folder where report files are gathered; its whole contents become the
	/// zip.
	/// </summary>
	private const string ReportFolderName = "Report";

	private readonly ICrashLogsRepository _crashLogsRepository;
	private readonly IEventAggregator _eventAggregator;
	private readonly ILocalApplicationData _localApplicationData;
	private readonly IOperatingSystemInformationController _operatingSystemInformationController;
	private readonly IEmailService _emailService;
	private readonly IConfiguration _configuration;
	private readonly ISettingsExportService _settingsExportService;
	/// <summary>
	/// Initial and maximum count of one, so it works as an async lock; releasing in a finally keeps
	/// a throwing check from blocking later ones.
	/// </summary>
	private readonly SemaphoreSlim _checkLock = new(1, 1);

	public CrashLogService(ICrashLogsRepository crashLogsRepository, IEventAggregator eventAggregator, ILocalApplicationData localApplicationData,
		IOperatingSystemInformationController osInfoController, IEmailService eMailService, IConfiguration configuration, ISettingsExportService settingsExportService)
	{
		_crashLogsRepository = crashLogsRepository;
		_eventAggregator = eventAggregator;
		_localApplicationData = localApplicationData;
		_operatingSystemInformationController = osInfoController;
		_emailService = eMailService;
		_configuration = configuration;
		_settingsExportService = settingsExportService;
		// Each written entry triggers an automatic scan with includeAllLogs set to true, so logs
		// from the prompt application are skipped. The async lambda is fire-and-forget, so
		// exceptions from it are logged here and not returned to the publisher.
		_eventAggregator.GetEvent<EntryWrittenEvent>().Subscribe(async () =>
		{
			try
			{
				await this.CheckForCrashLogs(true);
			}
			catch (Exception ex)
			{
				NLogger.Error("automatic crash log check failed", ex, source: nameof(CrashLogService));
			}
		});
	}

	/// <summary>
	/// Manual entry point: with includeAllLogs false, FilterLog never excludes a log, so prompt
	/// application logs are stored too.
	/// </summary>
	public Task<bool> CheckForCrashLogs()
	{
		return CheckForCrashLogs(false);
	}

	public async Task<bool> SendLogsEmailAsync(bool includeAllLogs = false)
	{
		// create the report
		string folderName = includeAllLogs ? NLogger.CONSISTENT_USER_REPORT_FOLDER_NAME : NLogger.MANUAL_USER_REPORT_FOLDER_NAME;
		// This path is the zip ExportLogsAsync writes under the same name, so the export must
		// finish before ReadAllBytes below.
		string logReportFilePath = Path.Combine(_localApplicationData.GetFolderPath(FolderType.Logs), folderName);
		await ExportLogsAsync(includeAllLogs);
		// create the message
		var subject = includeAllLogs ? ResourcesStrings.AutomaticFeedbackEmailSubject : ResourcesStrings.FeedbackEmailSubject;
		var message = new ItemBody();
		message.ContentType = BodyType.Text;
		message.Content = await _settingsExportService.AboutSettingsInfoAsync();

		// The single recipient comes from the "RecipientAddress" configuration key.
		List<Recipient> recipients = new List<Recipient>(1);
		recipients.Add(new Recipient
		{
			EmailAddress = new EmailAddress
			{
				Address = _configuration["RecipientAddress"]
			}
		});
		List<Attachment> attachments = new List<Attachment>(1);
		attachments.Add(new FileAttachment
		{
			OdataType = "#microsoft.graph.fileAttachment",
			Name = folderName,
			ContentType = "text/plain",
			ContentBytes = File.ReadAllBytes(logReportFilePath)
		});
		// If anything before the delete below throws, the zip stays in the logs folder until the
		// next export deletes it.
		var success = await _emailService.SendEmailAsync(subject, message, recipients, attachments);

		// delete the zip (or whatever poco) that's been created during the export.
		await _localApplicationData.DeleteItemAsync(folderName, FolderType.Logs);

		return success;
	}

	private async Task<bool> CheckForCrashLogs(bool includeAllLogs)
	{
		// Checks run one at a time, so a log that one check stores is seen as stored by the next.
		await _checkLock.WaitAsync();
		try
		{
			var count = 0;
			foreach (var crashLog in _operatingSystemInformationController.GetCrashLogs())
			{
				// A log is stored only if the repository lacks it and FilterLog keeps it. Example:
				// three logs, one already stored and one from the prompt application with
				// includeAllLogs true, gives count 1.
				if (!await _crashLogsRepository.CrashLogExistsAsync(crashLog) &&
					!FilterLog(includeAllLogs, crashLog))
				{
					await _crashLogsRepository.AddCrashLogAsync(crashLog);
					// A null message becomes an empty file. These .txt files are later moved into
					// the report by ExportLogsAsync.
					await _localApplicationData.CreateFileAsync(crashLog.Message ?? string.Empty, GetFileName(crashLog), FolderType.Logs);
					count++;
				}
			}
			bool found = count > 0;
			if (found)
			{
				NLogger.Info($"found {count} new crashlogs", nameof(CrashLogService));
				// The payload is includeAllLogs, so listeners can tell an automatic scan from a
				// manual one.
				this._eventAggregator.GetEvent<CrashLogsDialogEvent>().Publish(includeAllLogs);
			}
			return found;
		}
		finally
		{
			_checkLock.Release();
		}
	}

	private static bool FilterLog(bool includeAllLogs, CrashLog log)
	{
		// Excludes a log only when both hold: its application name starts with the prompt name,
		// compared case-insensitively, and includeAllLogs is true.
		return log.ApplicationName.StartsWith(ProdigiConstants.PROMPT_APPLICATION_NAME, StringComparison.InvariantCultureIgnoreCase) && includeAllLogs;
	}

	private async Task ExportLogsAsync(bool includeAllLogs)
	{
		var folderName = includeAllLogs ? NLogger.CONSISTENT_USER_REPORT_FOLDER_NAME : NLogger.MANUAL_USER_REPORT_FOLDER_NAME;
		var logFolderPath = _localApplicationData.GetFolderPath(FolderType.Logs);

		// Create report folder
		var reportFolderPath = Path.Combine(logFolderPath, ReportFolderName);

		await _localApplicationData.CreateFolderAsync(ReportFolderName, FolderType.Logs);

		// Move generated report to report folder
		var originalFiles = Directory.GetFiles(logFolderPath);
		foreach (var file in originalFiles)
		{
			var fileName = Path.GetFileName(file);
			var fileExtension = Path.GetExtension(file);
			if (fileExtension.Equals(".txt"))
			{
				File.Move(file, Path.Combine(reportFolderPath, fileName));
			}
		}

		// Copy database to report folder
		var files = Directory.GetFiles(ProdigiConstants.DATABASE_FOLDER_PATH);
		foreach (var file in files)
		{
			var fileName = Path.GetFileName(file);
			var fileExtension = Path.GetExtension(file);
			if (fileExtension.Equals(".txt_sqlite"))
			{
				File.Copy(file, Path.Combine(reportFolderPath, fileName));
			}
		}

		// Copy all possible settings to report folder
		foreach (var scope in SettingScope.ALL_SCOPES)
		{
			SaveSettingsToFile(scope, reportFolderPath);
		}

		// Delete previous report if exist
		await _localApplicationData.DeleteItemAsync(folderName, FolderType.Logs);
		// CreateFromDirectory throws if the target file already exists, which is why the previous
		// zip is deleted first.
		System.IO.Compression.ZipFile.CreateFromDirectory(reportFolderPath, Path.Combine(logFolderPath, folderName));
	}

	private static string GetFileName(CrashLog crashLog)
	{
		// Colons are not allowed in Windows file names, so a time part of 13:05:09 becomes
		// 13.05.09. With no fractional seconds, two logs from one application in the same second
		// get the same name.
		var ts = crashLog.TimeGenerated.ToString("yyyy-MM-ddTHH:mm:ss").Replace(':', '.');
		return $"{crashLog.ApplicationName}-{ts}.txt";
	}
}
