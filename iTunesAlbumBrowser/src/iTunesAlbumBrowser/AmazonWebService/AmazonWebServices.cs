namespace iTunesAlbumBrowser.AmazonWebService {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum Condition {
        
        All,
        
        New,
        
        Used,
        
        Collectible,
        
        Refurbished,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum ListLookupRequestListType {
        
        WishList,
        
        Listmania,
        
        WeddingRegistry,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum AudienceRating {
        
        G,
        
        PG,
        
        [System.Xml.Serialization.XmlEnumAttribute("PG-13")]
        PG13,
        
        R,
        
        [System.Xml.Serialization.XmlEnumAttribute("NC-17")]
        NC17,
        
        NR,
        
        Unrated,
        
        [System.Xml.Serialization.XmlEnumAttribute("6")]
        Item6,
        
        [System.Xml.Serialization.XmlEnumAttribute("12")]
        Item12,
        
        [System.Xml.Serialization.XmlEnumAttribute("16")]
        Item16,
        
        [System.Xml.Serialization.XmlEnumAttribute("18")]
        Item18,
        
        FamilyViewing,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum ItemSearchRequestAvailability {
        
        Available,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum ItemLookupRequestIdType {
        
        ASIN,
        
        UPC,
        
        SKU,
        
        EAN,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum DeliveryMethod {
        
        Ship,
        
        ISPU,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum ListListType {
        
        WishList,
        
        WeddingRegistry,
        
        BabyRegistry,
        
        Listmania,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum SellerListingSearchRequestOfferStatus {
        
        Open,
        
        Closed,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum SimilarityLookupRequestSimilarityType {
        
        Intersection,
        
        Random,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum CartModifyRequestItemAction {
        
        MoveToCart,
        
        SaveForLater,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum ListSearchRequestListType {
        
        WishList,
        
        WeddingRegistry,
        
        BabyRegistry,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum SellerListingLookupRequestIdType {
        
        Exchange,
        
        Listing,
        
        ASIN,
        
        SKU,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum HelpRequestHelpType {
        
        Operation,
        
        ResponseGroup,
    }
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="BrowseNodeLookupCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void BrowseNodeLookupCompletedEventHandler(object sender, BrowseNodeLookupCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="CartAddCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void CartAddCompletedEventHandler(object sender, CartAddCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="CartClearCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void CartClearCompletedEventHandler(object sender, CartClearCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="CartCreateCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void CartCreateCompletedEventHandler(object sender, CartCreateCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="CartGetCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void CartGetCompletedEventHandler(object sender, CartGetCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="CartModifyCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void CartModifyCompletedEventHandler(object sender, CartModifyCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="CustomerContentLookupCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void CustomerContentLookupCompletedEventHandler(object sender, CustomerContentLookupCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="CustomerContentSearchCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void CustomerContentSearchCompletedEventHandler(object sender, CustomerContentSearchCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="HelpCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void HelpCompletedEventHandler(object sender, HelpCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="ItemLookupCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void ItemLookupCompletedEventHandler(object sender, ItemLookupCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="ItemSearchCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void ItemSearchCompletedEventHandler(object sender, ItemSearchCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="ListLookupCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void ListLookupCompletedEventHandler(object sender, ListLookupCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="ListSearchCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void ListSearchCompletedEventHandler(object sender, ListSearchCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="MultiOperationCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void MultiOperationCompletedEventHandler(object sender, MultiOperationCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="SellerListingLookupCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void SellerListingLookupCompletedEventHandler(object sender, SellerListingLookupCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="SellerListingSearchCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void SellerListingSearchCompletedEventHandler(object sender, SellerListingSearchCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="SellerLookupCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void SellerLookupCompletedEventHandler(object sender, SellerLookupCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="SimilarityLookupCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void SimilarityLookupCompletedEventHandler(object sender, SimilarityLookupCompletedEventArgs e);
    
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="TransactionLookupCompletedEventArgs"/> that contains the event data.</param>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void TransactionLookupCompletedEventHandler(object sender, TransactionLookupCompletedEventArgs e);
}
