/*
 * Defines a SOAP client and the XML-serialized message classes for two calls: a search by artist
 * and title, and a lookup of items similar to given item IDs. Each call sends its request object
 * through SoapHttpClientProtocol.Invoke and deserializes the reply into the response classes.
 * Results arrive as Items groups holding Item entries, with images, attributes, prices, reviews,
 * similar products and track lists. Every type uses the single namespace constant NS, so a reply's
 * elements must carry that namespace to be read into these fields. A set of EventArgs subclasses
 * with no members of their own closes the file.
 */
namespace iTunesAlbumBrowser.AmazonWebService {
    using System;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    /// <summary>
    /// Client of the web shop's SOAP service (document/literal), with the two operations the
    /// ArtworkManager calls and only the parts of their messages that it reads or sets.
    /// </summary>
    [WebServiceBinding(Name = "AWSECommerceServiceBinding", Namespace = AWSECommerceService.NS)]
    public class AWSECommerceService : SoapHttpClientProtocol {

        /// <summary>
        /// The binding, the parameter and return elements, and every XmlType refer to this
        /// constant, so changing it changes the namespace of all messages at once.
        /// </summary>
        public const string NS = "http://webservices.amazon.com/AWSECommerceService/2006-11-14";

        public AWSECommerceService() {
            // The endpoint comes from application settings each time a client is created, and Url
            // can still be changed afterwards.
            Url = global::iTunesAlbumBrowser.Properties.Settings.Default.iTunesAlbumBrowser_AmazonWebService_AWSECommerceService;
        }

        /// <summary>
        /// Literal use with the Bare parameter style makes the parameter object itself the SOAP
        /// body element, named ItemSearch by the XmlElement on the parameter. The first argument is
        /// sent as the SOAPAction.
        /// </summary>
        [SoapDocumentMethod("http://soap.amazon.com/ItemSearch", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("ItemSearchResponse", Namespace = NS)]
        public ItemSearchResponse ItemSearch([XmlElement("ItemSearch", Namespace = NS)] ItemSearch ItemSearch1) {
            // Invoke finds the method by this name, so it must match the C# method name. It
            // returns the return value and any out values as an array, and index 0 is the return
            // value.
            return (ItemSearchResponse)Invoke("ItemSearch", new object[] { ItemSearch1 })[0];
        }

        [SoapDocumentMethod("http://soap.amazon.com/SimilarityLookup", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("SimilarityLookupResponse", Namespace = NS)]
        public SimilarityLookupResponse SimilarityLookup([XmlElement("SimilarityLookup", Namespace = NS)] SimilarityLookup SimilarityLookup1) {
            // Same pattern as ItemSearch: the name passed to Invoke matches this method, and index
            // 0 of the result is the response.
            return (SimilarityLookupResponse)Invoke("SimilarityLookup", new object[] { SimilarityLookup1 })[0];
        }
    }

    [XmlType(Namespace = AWSECommerceService.NS)]
    public class ItemSearch {
        public string SubscriptionId;
        /// <summary>
        /// With XmlElement on an array, each entry becomes its own Request element directly under
        /// ItemSearch, with no wrapping element.
        /// </summary>
        [XmlElement("Request")]
        public ItemSearchRequest[] Request;
    }

    [XmlType(Namespace = AWSECommerceService.NS)]
    public class ItemSearchRequest {
        public string Artist;
        public string SearchIndex;
        public string Title;
        /// <summary>
        /// Each string becomes its own ResponseGroup element.
        /// </summary>
        [XmlElement("ResponseGroup")]
        public string[] ResponseGroup;
    }

    [XmlType(Namespace = AWSECommerceService.NS)]
    public class SimilarityLookup {
        public string SubscriptionId;
        [XmlElement("Request")]
        public SimilarityLookupRequest[] Request;
    }

    [XmlType(Namespace = AWSECommerceService.NS)]
    public class SimilarityLookupRequest {
        /// <summary>
        /// Each ID becomes its own ItemId element inside the request.
        /// </summary>
        [XmlElement("ItemId")]
        public string[] ItemId;
        [XmlElement("ResponseGroup")]
        public string[] ResponseGroup;
    }

    [XmlType(Namespace = AWSECommerceService.NS)]
    public class ItemSearchResponse {
        /// <summary>
        /// A reply may hold several Items elements; each one fills one entry of this array.
        /// </summary>
        [XmlElement("Items")]
        public Items[] Items;
    }

    [XmlType(Namespace = AWSECommerceService.NS)]
    public class SimilarityLookupResponse {
        [XmlElement("Items")]
        public Items[] Items;
    }

    [XmlType(Namespace = AWSECommerceService.NS)]
    public class Items {
        public Request Request;
        [XmlElement("Item")]
        public Item[] Item;
    }

    [XmlType(Namespace = AWSECommerceService.NS)]
    public class Request {
        /// <summary>
        /// XmlArrayItem makes Errors a wrapper element with one Error child for each entry.
        /// IsNullable=false means a null entry is left out instead of being written as nil.
        /// </summary>
        [XmlArrayItem("Error", IsNullable = false)]
        public ErrorsError[] Errors;
    }

    /// <summary>
    /// AnonymousType marks a type that the schema declares inline rather than by name; the other
    /// classes marked this way follow the same rule.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = AWSECommerceService.NS)]
    public class ErrorsError {
        public string Code;
        public string Message;
    }

    [XmlType(Namespace = AWSECommerceService.NS)]
    public class Item {
        public string ASIN;
        public string DetailPageURL;
        /// <summary>
        /// This Image is the class declared below in this namespace, which holds only a URL string,
        /// not a System.Drawing image; the three size variants share it.
        /// </summary>
        public Image SmallImage;
        public Image MediumImage;
        public Image LargeImage;
        public ItemAttributes ItemAttributes;
        public OfferSummary OfferSummary;
        public CustomerReviews CustomerReviews;
        [XmlArrayItem("EditorialReview", IsNullable = false)]
        public EditorialReview[] EditorialReviews;
        [XmlArrayItem("SimilarProduct", IsNullable = false)]
        public SimilarProductsSimilarProduct[] SimilarProducts;
        /// <summary>
        /// Tracks is a wrapper element with one Disc child per disc, and each disc lists its Track
        /// elements.
        /// </summary>
        [XmlArrayItem("Disc", IsNullable = false)]
        public TracksDisc[] Tracks;
        [XmlArrayItem("ListmaniaList", IsNullable = false)]
        public ListmaniaListsListmaniaList[] ListmaniaLists;
    }

    [XmlType(Namespace = AWSECommerceService.NS)]
    public class Image {
        public string URL;
    }

    [XmlType(Namespace = AWSECommerceService.NS)]
    public class ItemAttributes {
        [XmlElement("Artist")]
        public string[] Artist;
        public string Title;
        public Price ListPrice;
    }

    [XmlType(Namespace = AWSECommerceService.NS)]
    public class Price {
        public string FormattedPrice;
    }

    [XmlType(Namespace = AWSECommerceService.NS)]
    public class OfferSummary {
        public Price LowestNewPrice;
    }

    [XmlType(Namespace = AWSECommerceService.NS)]
    public class CustomerReviews {
        /// <summary>
        /// Ratings are read as decimal, so a reply whose rating text is not a number makes
        /// deserialization throw.
        /// </summary>
        public decimal AverageRating;
        [XmlElement("Review")]
        public Review[] Review;
    }

    [XmlType(Namespace = AWSECommerceService.NS)]
    public class Review {
        public decimal Rating;
        public string Summary;
        public string Content;
    }

    [XmlType(Namespace = AWSECommerceService.NS)]
    public class EditorialReview {
        public string Source;
        public string Content;
    }

    [XmlType(AnonymousType = true, Namespace = AWSECommerceService.NS)]
    public class SimilarProductsSimilarProduct {
        public string ASIN;
        public string Title;
    }

    [XmlType(AnonymousType = true, Namespace = AWSECommerceService.NS)]
    public class TracksDisc {
        [XmlElement("Track")]
        public TracksDiscTrack[] Track;
        /// <summary>
        /// The disc number is an XML attribute and is kept as a string, so callers must parse it
        /// before using it as a number.
        /// </summary>
        [XmlAttribute(DataType = "positiveInteger")]
        public string Number;
    }

    [XmlType(AnonymousType = true, Namespace = AWSECommerceService.NS)]
    public class TracksDiscTrack {
        [XmlAttribute(DataType = "positiveInteger")]
        public string Number;
        /// <summary>
        /// The track title is the element's own text and Number comes from its attribute. For
        /// example, &lt;Track Number="3"&gt;Intro&lt;/Track&gt; gives Number "3" and Value "Intro".
        /// </summary>
        [XmlText]
        public string Value;
    }

    [XmlType(AnonymousType = true, Namespace = AWSECommerceService.NS)]
    public class ListmaniaListsListmaniaList {
        public string ListId;
        public string ListName;
    }

    /// <summary>
    /// Each of these classes derives from EventArgs and adds no members.
    /// </summary>
    public class BrowseNodeLookupCompletedEventArgs : EventArgs { }
    public class CartAddCompletedEventArgs : EventArgs { }
    public class CartClearCompletedEventArgs : EventArgs { }
    public class CartCreateCompletedEventArgs : EventArgs { }
    public class CartGetCompletedEventArgs : EventArgs { }
    public class CartModifyCompletedEventArgs : EventArgs { }
    public class CustomerContentLookupCompletedEventArgs : EventArgs { }
    public class CustomerContentSearchCompletedEventArgs : EventArgs { }
    public class HelpCompletedEventArgs : EventArgs { }
    public class ItemLookupCompletedEventArgs : EventArgs { }
    public class ItemSearchCompletedEventArgs : EventArgs { }
    public class ListLookupCompletedEventArgs : EventArgs { }
    public class ListSearchCompletedEventArgs : EventArgs { }
    public class MultiOperationCompletedEventArgs : EventArgs { }
    public class SellerListingLookupCompletedEventArgs : EventArgs { }
    public class SellerListingSearchCompletedEventArgs : EventArgs { }
    public class SellerLookupCompletedEventArgs : EventArgs { }
    public class SimilarityLookupCompletedEventArgs : EventArgs { }
    public class TransactionLookupCompletedEventArgs : EventArgs { }
}
