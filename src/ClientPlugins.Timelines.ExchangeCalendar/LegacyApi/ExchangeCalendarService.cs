/*
 * Fetches calendar items for a time window from Exchange Web Services over SOAP. The public method
 * builds an HTTPS binding with Basic credentials and a calendar view capped at 100 entries. It
 * passes both to the private overload, which sends a FindItem request on the calendar folder and
 * casts the returned items. A non-success response throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Exchange365WS;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

public class ExchangeCalendarService
{
  public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from,
    DateTime to)
  {
    var uri = new Uri("https://outlook.office365.com/ews/Exchange.asmx");
    var binding = new BasicHttpBinding();
    // Transport mode sends the username and password set below under HTTPS with each request.
    binding.Security.Mode = BasicHttpSecurityMode.Transport;
    binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
    var endpointAddress = new EndpointAddress(uri);

    var client = new ExchangeServicePortTypeClient(binding, endpointAddress);
    client.ClientCredentials.UserName.UserName = username;
    client.ClientCredentials.UserName.Password = password;

    var calendarView = new CalendarViewType
    {
      StartDate = from,
      EndDate = to,
      MaxEntriesReturned = 100,
      MaxEntriesReturnedSpecified = true
    };

    return GetCalendarItems(client, calendarView);
  }

  private static IEnumerable<CalendarItemType> GetCalendarItems(ExchangeServicePortTypeClient client,
    CalendarViewType calendarView)
  {
    var findItemRequest = new FindItemType();

    findItemRequest.ParentFolderIds = new[]
    {
      new DistinguishedFolderIdType()
    };
    var target = (DistinguishedFolderIdType)findItemRequest.ParentFolderIds[0];
    target.Id = DistinguishedFolderIdNameType.calendar;

    // Shallow returns only items directly in the calendar folder.
    findItemRequest.Traversal = ItemQueryTraversalType.Shallow;
    findItemRequest.ItemShape = new ItemResponseShapeType
    {
      BaseShape = DefaultShapeNamesType.AllProperties
    };
    findItemRequest.Item = calendarView;

    var findItemResponse =
      client.FindItem(new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null,
        findItemRequest));
    // Only one folder is queried, so only the first response message is read.
    var responseMessage = findItemResponse.FindItemResponse1.ResponseMessages.Items[0];
    if (responseMessage.ResponseClass != ResponseClassType.Success)
      throw new Exception(
        $"Failed to get calendar items: {responseMessage.ResponseCode}:{responseMessage.MessageText}");

    var messageType = (FindItemResponseMessageType)responseMessage;

    var items = (ArrayOfRealItemsType)messageType.RootFolder.Item;

    // A window with no items yields an empty array rather than null.
    if (items.Items == null) return new CalendarItemType[0];

    // Cast is lazy, so a non-calendar item throws only when the caller enumerates the result.
    return items.Items.Cast<CalendarItemType>();
  }
}
