// Stand-in for the generated EWS client Exchange365WS: FindItem posted as SOAP to EXCHANGE_EWS_URL (else the given endpoint).
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Exchange365WS
{
    public class ExchangeServicePortTypeClient
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";
        static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";

        readonly Uri address;

        public ClientCredentials ClientCredentials { get; } = new ClientCredentials();

        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress)
        {
            var setting = Environment.GetEnvironmentVariable("EXCHANGE_EWS_URL");
            address = string.IsNullOrEmpty(setting) ? remoteAddress.Uri : new Uri(setting);
        }

        public FindItemResponse FindItem(FindItemRequest request)
        {
            var findItem = request.FindItem;
            var view = (CalendarViewType)findItem.Item;
            var body = new XElement(Messages + "FindItem", new XAttribute("Traversal", findItem.Traversal),
                new XElement(Messages + "ItemShape", new XElement(Types + "BaseShape", findItem.ItemShape.BaseShape)),
                new XElement(Messages + "CalendarView",
                    view.MaxEntriesReturnedSpecified ? new XAttribute("MaxEntriesReturned", view.MaxEntriesReturned) : null,
                    new XAttribute("StartDate", XmlConvert.ToString(view.StartDate, XmlDateTimeSerializationMode.Local)),
                    new XAttribute("EndDate", XmlConvert.ToString(view.EndDate, XmlDateTimeSerializationMode.Local))),
                new XElement(Messages + "ParentFolderIds", findItem.ParentFolderIds.OfType<DistinguishedFolderIdType>()
                    .Select(folder => new XElement(Types + "DistinguishedFolderId", new XAttribute("Id", folder.Id)))));
            var envelope = new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", Soap), new XAttribute(XNamespace.Xmlns + "t", Types), new XAttribute(XNamespace.Xmlns + "m", Messages),
                new XElement(Soap + "Header", new XElement(Types + "DateTimePrecision", request.DateTimePrecision)),
                new XElement(Soap + "Body", body));

            using var httpClient = new HttpClient();
            using var message = new HttpRequestMessage(HttpMethod.Post, address)
            {
                Content = new StringContent(envelope.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml")
            };
            message.Headers.Add("SOAPAction", "\"http://schemas.microsoft.com/exchange/services/2006/messages/FindItem\"");
            message.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(
                Encoding.UTF8.GetBytes(ClientCredentials.UserName.UserName + ":" + ClientCredentials.UserName.Password)));
            using var response = httpClient.Send(message);
            var text = response.Content.ReadAsStringAsync().Result;
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new MessageSecurityException($"The HTTP request is unauthorized with client authentication scheme 'Basic'. {text}");
            if (!response.IsSuccessStatusCode)
                throw new CommunicationException($"{(int)response.StatusCode} {response.ReasonPhrase}: {text}");

            var messages = XDocument.Parse(text).Descendants(Messages + "ResponseMessages").Elements().Select(element => new FindItemResponseMessageType
            {
                ResponseClass = Enum.Parse<ResponseClassType>((string)element.Attribute("ResponseClass")),
                ResponseCode = (string)element.Element(Messages + "ResponseCode"),
                MessageText = (string)element.Element(Messages + "MessageText"),
                RootFolder = element.Element(Messages + "RootFolder") is { } root
                    ? new FindItemParentType
                    {
                        Item = new ArrayOfRealItemsType
                        {
                            Items = root.Element(Types + "Items")?.Elements(Types + "CalendarItem").Select(ReadCalendarItem).ToArray()
                        }
                    }
                    : null
            });
            return new FindItemResponse { FindItemResponse1 = new FindItemResponseType { ResponseMessages = new ArrayOfResponseMessagesType { Items = messages.ToArray<ResponseMessageType>() } } };
        }

        static CalendarItemType ReadCalendarItem(XElement item) => new CalendarItemType
        {
            ItemId = new ItemIdType { Id = (string)item.Element(Types + "ItemId")?.Attribute("Id") },
            Subject = (string)item.Element(Types + "Subject"),
            Location = (string)item.Element(Types + "Location"),
            Categories = item.Element(Types + "Categories")?.Elements(Types + "String").Select(category => category.Value).ToArray(),
            Start = DateTime.Parse((string)item.Element(Types + "Start"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
            End = DateTime.Parse((string)item.Element(Types + "End"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
            IsAllDayEvent = (bool?)item.Element(Types + "IsAllDayEvent") ?? false
        };
    }

    public class FindItemRequest
    {
        public FindItemType FindItem;
        public DateTimePrecisionType DateTimePrecision;

        public FindItemRequest(object exchangeImpersonation, object mailboxCulture, object requestVersion, object timeZoneContext,
            DateTimePrecisionType dateTimePrecision, object managementRole, FindItemType findItem)
        {
            DateTimePrecision = dateTimePrecision;
            FindItem = findItem;
        }
    }

    public class FindItemResponse
    {
        public FindItemResponseType FindItemResponse1 { get; set; }
    }

    public class FindItemResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages { get; set; }
    }

    public class ArrayOfResponseMessagesType
    {
        public ResponseMessageType[] Items { get; set; }
    }

    public class ResponseMessageType
    {
        public ResponseClassType ResponseClass { get; set; }
        public string ResponseCode { get; set; }
        public string MessageText { get; set; }
    }

    public class FindItemResponseMessageType : ResponseMessageType
    {
        public FindItemParentType RootFolder { get; set; }
    }

    public class FindItemParentType
    {
        public object Item { get; set; }
    }

    public class ArrayOfRealItemsType
    {
        public CalendarItemType[] Items { get; set; }
    }

    public class CalendarItemType
    {
        public ItemIdType ItemId { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public string[] Categories { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool IsAllDayEvent { get; set; }
    }

    public class ItemIdType
    {
        public string Id { get; set; }
    }

    public class FindItemType
    {
        public BaseFolderIdType[] ParentFolderIds { get; set; }
        public ItemQueryTraversalType Traversal { get; set; }
        public ItemResponseShapeType ItemShape { get; set; }
        public object Item { get; set; }
    }

    public class BaseFolderIdType
    {
    }

    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        public DistinguishedFolderIdNameType Id { get; set; }
    }

    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape { get; set; }
    }

    public class CalendarViewType
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int MaxEntriesReturned { get; set; }
        public bool MaxEntriesReturnedSpecified { get; set; }
    }

    public enum DistinguishedFolderIdNameType { calendar }

    public enum ItemQueryTraversalType { Shallow }

    public enum DefaultShapeNamesType { IdOnly, AllProperties }

    public enum DateTimePrecisionType { Seconds }

    public enum ResponseClassType { Success, Warning, Error }
}
