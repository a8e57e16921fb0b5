/*
 * Sends mail through Microsoft Graph, using a new client made for each send. The client takes its
 * base URL from configuration and uses an anonymous authentication provider. The message goes to
 * the sender address read from configuration, and no copy is saved to sent items. Any exception is
 * logged as a warning and reported as false instead of being thrown.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.SendMail;
using Microsoft.Kiota.Abstractions.Authentication;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.ProdigiCommon.Service;

/// <summary>
/// Sends mail through Microsoft Graph, from the "Graph" settings' sender at the Graph address.
/// </summary>
public sealed class GraphEmailService(IConfiguration configuration) : IEmailService
{
    public async Task<bool> SendEmailAsync(string subject, ItemBody body, List<Recipient> recipients, List<Attachment> attachments)
    {
        var client = new GraphServiceClient(new HttpClient(), new AnonymousAuthenticationProvider(), configuration["Graph:BaseUrl"]);
        try
        {
            await client.Users[configuration["Graph:SenderAddress"]].SendMail.PostAsync(new SendMailPostRequestBody
            {
                Message = new Message { Subject = subject, Body = body, ToRecipients = recipients, Attachments = attachments },
                SaveToSentItems = false
            });
            return true;
        }
        catch (Exception ex)
        {
            NLogger.Warn("The e-mail was not sent", ex, source: nameof(GraphEmailService));
            return false;
        }
    }
}
