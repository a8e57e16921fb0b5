using Microsoft.Graph.Models;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;

public interface IEmailService
{
    /// <summary>
    /// Sends the message and tells whether the mail service accepted it.
    /// </summary>
    Task<bool> SendEmailAsync(string subject, ItemBody body, List<Recipient> recipients, List<Attachment> attachments);
}
