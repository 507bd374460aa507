/*
 * Finds album cover images and album details, keeping covers as JPEG files in a Covers folder
 * under the application base directory and querying the Amazon product web service when the cache
 * has nothing. CoverFileName builds every cache path, and a sibling file with the .xxx extension
 * marks an album whose web lookup found no image, so IsUnregistered and GetCover can skip it
 * unless a retry is asked for. For a playlist, GetCover first copies artwork embedded in its first
 * tracks through iTunes into the cache, then reads the cache or falls back to the web.
 * GetExtraInfo builds HTML fragments of reviews, similar albums, lists, tracks and a buy link, and
 * GetCovers gathers up to 30 candidate images. Each ItemSearch request goes through wait1Second,
 * which keeps those requests at least one second apart using a static timestamp shared by all
 * instances.
 */
using System;
using System.Drawing;
using iTunesLib;
using System.IO;
using System.Net;

namespace iTunesAlbumBrowser
{
    /// <summary>
    /// Holds no unmanaged resources; the IDisposable members only set a flag, and each web service
    /// client is created and disposed inside the method that uses it.
    /// </summary>
    public class ArtworkManager : IDisposable
    {
        /// <summary>
        /// Set by Dispose(bool); nothing else in the class reads it.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Sent as the SubscriptionId of every ItemSearch and SimilarityLookup request built here.
        /// </summary>
        string amazonSubscriptionID = "YOUR_AMAZON_SUBSCRIPTION_ID";

        /// <summary>
        /// Endpoint taken from application settings, rewritten once by the constructor and then
        /// assigned to the Url of each service client this instance creates.
        /// </summary>
        string webServiceUrl = iTunesAlbumBrowser.Properties.Settings.Default.iTunesAlbumBrowser_AmazonWebService_AWSECommerceService;

        public ArtworkManager()
        {
            // Swaps the ".co.uk" part of the configured endpoint for the server suffix chosen in
            // Program.AB, so with AmazonServer ".de" a host ending in ".co.uk" is requested at
            // ".de" instead; if the setting holds no ".co.uk" the URL is left as it is.
            webServiceUrl = webServiceUrl.Replace(".co.uk", Program.AB.AmazonServer);
        }

        /// <summary>
        /// Builds the cache path from artist and album after tofilename replaces path-illegal
        /// characters, so Artist "AC/DC" and Album "Back in Black" give the base directory plus
        /// "Covers/AC_DC - Back in Black.jpg". A null or empty artist gives just the album name,
        /// and a null or empty album gives just the artist name.
        /// </summary>
        public static string CoverFileName(string Artist, string Album)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory + "Covers";

            string file;
            // Checked before the album, so when both are empty the name is ".jpg" built from the
            // empty album.
            if (Artist == null || Artist == "")
            {
                file = dir + "/" + tofilename(Album + ".jpg");
            }
            else
                if (Album == null || Album == "")
            {
                file = dir + "/" + tofilename(Artist + ".jpg");
            }
            else
            {
                file = dir + "/" + tofilename(Artist + " - " + Album + ".jpg");
            }
            return file;
        }

        /// <summary>
        /// Returns true only when neither the cached cover nor the not-found marker exists, meaning
        /// no lookup for this album has ever left a result on disk.
        /// </summary>
        public static bool IsUnregistered(iTunesLibraryParser.Playlist p)
        {
            string Artist = p.Artist;
            // Playlists stand for albums here, so the playlist name is used as the album title,
            // the same way GetCover and CacheImageFromMP3 do, keeping all three on one cache path.
            string Album = p.Name;

            string file = CoverFileName(Artist, Album);
            // The marker path differs from the cover path only in extension; the same Replace is
            // used wherever the marker is read or written, so the two names always stay paired.
            string nonFile = file.Replace(".jpg", ".xxx");
            if (File.Exists(file) || File.Exists(nonFile))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Tries to fill the cache from artwork embedded in the album's own files before any web
        /// lookup. It does nothing when the cover file already exists, or when a not-found marker
        /// exists and no retry was requested; the marker does not block this local search when
        /// retrying.
        /// </summary>
        private static void CacheImageFromMP3(iTunesLibraryParser.Playlist p, bool retryIfPreviouslyNotFound)
        {
            try
            {
                string Artist = p.Artist;
                string Album = p.Name;

                string file = CoverFileName(Artist, Album);
                string nonFile = file.Replace(".jpg", ".xxx");
                if (!File.Exists(file))
                {
                    if (!File.Exists(nonFile) || retryIfPreviouslyNotFound)
                    {
                        Program.DoDebug("Look for image in iTunes for " + p.Artist + "/" + p.Name);
                        // Looks at no more than the first three tracks: with TrackCount 12 the
                        // loop runs i = 1..3, with TrackCount 2 only i = 1..2, and with 0 it does
                        // not run at all.
                        for (int i = 1; i <= (p.TrackCount < 3 ? p.TrackCount : 3); i++)
                        {
                            // Tracks() is indexed from zero while the loop counter starts at 1,
                            // hence i - 1.
                            IITTrack track = p.Tracks()[i - 1].ItunesTrack;
                            // A null ItunesTrack means the playlist entry has no live iTunes track
                            // behind it, so that entry is passed over and the next one is tried.
                            if ((track != null) && (track.Artwork.Count != 0))
                            {
                                // The iTunes artwork collection is indexed from 1, so this is the
                                // first picture of the track; it is written straight to the cache
                                // path that GetCover reads next.
                                track.Artwork[1].SaveArtworkToFile(file);
                                // Stops after the first track that yields artwork, so at most one
                                // file is written per call.
                                break;
                            }
                        }
                    }
                }
            }

            catch (Exception e)
            {
                // Any COM or file error is logged and swallowed, so GetCover still goes on to the
                // cache and web lookups.
                Program.DoDebug("EXCEPTION finding image in mp3: " + e.Message);
                Program.DoDebug(e.StackTrace);
            }
        }
        /// <summary>
        /// Runs the embedded-artwork step first so that, when a track carries a picture, the string
        /// overload finds it already cached and makes no web request.
        /// </summary>
        public  Image GetCover(iTunesLibraryParser.Playlist p, bool lookupArt, bool retryIfPreviouslyNotFound)
        {
            string Artist = p.Artist;
            string Album = p.Name;
            CacheImageFromMP3(p, retryIfPreviouslyNotFound);
            return GetCover(Artist, Album, lookupArt, retryIfPreviouslyNotFound);
        }
        /// <summary>
        /// Returns the cached cover if present; otherwise, when lookupArt is set and no marker
        /// blocks it, searches the web, saves the first image found to the cache and returns it.
        /// Returns null when no image was obtained, writing a not-found marker if a web search was
        /// started but gave no image. Every exception except a thread abort becomes a null result.
        /// </summary>
        public  Image GetCover(string Artist, string Album, bool lookupArt, bool retryIfPreviouslyNotFound)
        {
            try
            {
                // A form-level setting decides which image size to try first in the web results
                // below.
                bool large = MainForm.GetLargeArtwork;
                Image bmp = null;
                // Stays true when no web search starts, so a cache hit returns its image and a
                // skipped lookup returns null without writing a marker.
                bool saveInCache = true;
                string file = CoverFileName(Artist, Album);
                bool tryWeb = true;
                if (File.Exists(file))
                {
                    bmp = CustomControlLibrary.Imaging.FromFile(file);
                    // A cache hit needs no web request even if lookupArt is set.
                    tryWeb = false;
                }
                else
                {
                    // With no cover and no marker, tryWeb keeps its initial true, so an album
                    // never looked up is searched.
                    string nonFile = file.Replace(".jpg", ".xxx");
                    if (File.Exists(nonFile))
                    {
                        if (retryIfPreviouslyNotFound == true)
                        {
                            tryWeb = true;
                        }
                        else
                        {
                            tryWeb = false;
                        }
                    }
                }
                if (lookupArt == true)
                {   // now look on the web for the gfx
                    if (tryWeb == true)
                    {
                        try
                        {
                            // Entries whose artist is the literal "Genre:" are never searched on
                            // the web; they fall through with saveInCache still true and return
                            // whatever the cache gave, null if nothing.
                            if (Artist != @"Genre:")
                            {
                                using (AmazonWebService.AWSECommerceService amazonService = new AmazonWebService.AWSECommerceService())
                                {
                                    amazonService.Url = webServiceUrl;

                                    // Cleared before the request so that any failure from here on,
                                    // including exceptions swallowed by the catch below, ends in
                                    // the marker branch; only a saved image sets it back.
                                    saveInCache = false;

                                    AmazonWebService.ItemSearch ItemSearch1 = new AmazonWebService.ItemSearch();
                                    AmazonWebService.ItemSearchRequest ItemSearchRequest1 = new AmazonWebService.ItemSearchRequest();
                                    ItemSearch1.SubscriptionId = amazonSubscriptionID;

                                    ItemSearchRequest1.ResponseGroup = new string[] { "Images" };
                                    ItemSearchRequest1.SearchIndex = "Music";
                                    // Artist and title are passed through normalise so only ASCII
                                    // characters are sent; an empty value is sent as "".
                                    ItemSearchRequest1.Artist = normalise(Artist);
                                    ItemSearchRequest1.Title = normalise(Album);

                                    // Placed right before the request so the one-second spacing
                                    // covers the request itself, not the building of it.
                                    wait1Second();

                                    ItemSearch1.Request = new AmazonWebService.ItemSearchRequest[] { ItemSearchRequest1 };

                                    AmazonWebService.ItemSearchResponse ItemSearchResponse = amazonService.ItemSearch(ItemSearch1);
                                    if (ItemSearchResponse == null)
                                    {
                                        throw new Exception("Server Error - no response recieved!");
                                    }

                                    AmazonWebService.Items[] arrayOfItems = ItemSearchResponse.Items;
                                    if (arrayOfItems == null)
                                    {
                                        throw new Exception("Server Error - empty response!");
                                    }

                                    // A request-level error reported by the service is turned into
                                    // an exception, which the empty catch below absorbs, leaving
                                    // saveInCache false so a marker is written.
                                    if (arrayOfItems[0].Request.Errors != null)
                                    {
                                        throw new Exception(arrayOfItems[0].Request.Errors[0].Message);
                                    }

                                    if (arrayOfItems != null)
                                    {
                                        // Only the first Items group is used: the unconditional
                                        // break at the end of this loop body ends it after one
                                        // pass.
                                        foreach (AmazonWebService.Items Items in arrayOfItems)
                                        {
                                            if (Items == null)
                                                break;
                                            AmazonWebService.Item[] arrayOfItem = Items.Item;
                                            if (arrayOfItem == null)
                                                break;
                                            foreach (AmazonWebService.Item Item in arrayOfItem)
                                            {
                                                // Large mode tries Large, then Medium, then Small;
                                                // normal mode tries Medium, then Large, then Small.
                                                // The first non-null URL is downloaded, and an item
                                                // with none of the three leaves bmp unchanged.
                                                if (large == true)
                                                {
                                                    if (Item.LargeImage.URL != null)
                                                        bmp = GetImageFromURL(Item.LargeImage.URL);
                                                    else if (Item.MediumImage.URL != null)
                                                        bmp = GetImageFromURL(Item.MediumImage.URL);
                                                    else if (Item.SmallImage.URL != null)
                                                        bmp = GetImageFromURL(Item.SmallImage.URL);
                                                }
                                                else
                                                {
                                                    if (Item.MediumImage.URL != null)
                                                        bmp = GetImageFromURL(Item.MediumImage.URL);
                                                    else if (Item.LargeImage.URL != null)
                                                        bmp = GetImageFromURL(Item.LargeImage.URL);
                                                    else if (Item.SmallImage.URL != null)
                                                        bmp = GetImageFromURL(Item.SmallImage.URL);
                                                }
                                                // The first item that yields an image is written to
                                                // the cache as JPEG and ends the search; items with
                                                // no usable image are skipped in favour of the next
                                                // result.
                                                if (bmp != null)
                                                {
                                                    // Saved under the .jpg name, so later calls,
                                                    // IsUnregistered and CacheImageFromMP3 all treat the
                                                    // album as having a cover; an older .xxx marker is
                                                    // left where it is.
                                                    bmp.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
                                                    saveInCache = true;
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                    amazonService.Dispose();
                                }
                            }
                        }
                        catch { }
                    }
                }
                // Reached with false only when a web search started but no image was saved, so the
                // marker records the miss and later calls without a retry skip the web.
                if (saveInCache == false)
                {
                    try
                    {
                        // File.Create returns an open stream, which is closed at once so only an
                        // empty marker file is left and no handle is held; a failure to create it
                        // is ignored and null is still returned.
                        File.Create(file.Replace(".jpg", ".xxx")).Close();
                    }
                    catch { }
                    return null;
                }
                else
                {
                    return bmp;
                }
            }
            catch (System.Threading.ThreadAbortException e)
            {
                // Thread aborts are rethrown rather than swallowed by the catch-all below, so
                // aborting a worker thread during a lookup still ends that thread.
                throw e;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Starts two seconds in the past so the first request after startup is not delayed; being
        /// static, it is shared by all instances.
        /// </summary>
        private static DateTime lastLookup = DateTime.Now.Subtract(new TimeSpan(0, 0, 2));
        /// <summary>
        /// Asks the service for products similar to one ASIN and returns them as HTML list items of
        /// the form "Artist: link to title". On any error the exception text goes to the console
        /// and whatever items were built so far are returned, an empty string if none.
        /// </summary>
        private string makeListLinks(string asin)
        {
            string s = ""; ;
            try
            {
                AmazonWebService.AWSECommerceService amazonService = new AmazonWebService.AWSECommerceService();
                amazonService.Url = webServiceUrl;

                AmazonWebService.SimilarityLookup sl = new AmazonWebService.SimilarityLookup();
                AmazonWebService.SimilarityLookupRequest slr = new AmazonWebService.SimilarityLookupRequest();

                sl.SubscriptionId = amazonSubscriptionID;

                // The Small response group is asked for, which is where the artist, title and
                // detail page URL read below come from.
                slr.ResponseGroup = new string[] { "Small" };
                slr.ItemId = new string[] { asin };

                sl.Request = new AmazonWebService.SimilarityLookupRequest[] { slr };

                AmazonWebService.SimilarityLookupResponse c = amazonService.SimilarityLookup(sl);
                if (c == null)
                {
                    throw new Exception("Server Error - no response recieved!");
                }

                AmazonWebService.Items[] items = c.Items;
                if (items == null)
                {
                    throw new Exception("Server Error - empty response!");
                }

                if (items[0].Request.Errors != null)
                {
                    throw new Exception(items[0].Request.Errors[0].Message);
                }

                if (items != null)
                {
                    foreach (AmazonWebService.Items i in items)
                    {
                        if (i != null)
                        {
                            AmazonWebService.Item[] item = i.Item;
                            if (item != null)
                            {
                                foreach (AmazonWebService.Item it in item)
                                {
                                    if (it != null)
                                    {
                                        AmazonWebService.ItemAttributes itemAtt = it.ItemAttributes;
                                        if (itemAtt != null)
                                        {
                                            // Only the first listed artist of each similar product
                                            // is shown; artist and title are HTML-encoded, and the
                                            // detail link opens through clickLinkAttributes.
                                            s += "\n<li>" + htmlText(it.ItemAttributes.Artist[0]) + ": <a " + clickLinkAttributes(it.DetailPageURL) + ">" + htmlText(it.ItemAttributes.Title) + "</a></li>";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return s;

        }
        /// <summary>
        /// Fills three outputs for one album: reviewtext with editorial and customer reviews,
        /// details with similar albums, lists, tracks and a buy link, and trackCount with the track
        /// count. The outputs start as empty strings and 0, and on any failure they keep whatever
        /// was appended before it, since every error is logged and swallowed except a thread abort.
        /// </summary>
        public  void GetExtraInfo(string Artist, string Album, out string reviewtext, out string details, out int trackCount)
        {
            trackCount = 0;
            reviewtext = "";
            details = "";
            Program.DoDebug("Get extra info for " + Artist + "/" + Album);
            try
            {
                try
                {
                    using (AmazonWebService.AWSECommerceService amazonService = new AmazonWebService.AWSECommerceService())
                    {
                        amazonService.Url = webServiceUrl;

                        Program.DoDebug(". lookup on web");
                        AmazonWebService.ItemSearch ItemSearch1 = new AmazonWebService.ItemSearch();
                        AmazonWebService.ItemSearchRequest ItemSearchRequest1 = new AmazonWebService.ItemSearchRequest();

                        ItemSearch1.SubscriptionId = amazonSubscriptionID;

                        // Several response groups in one request supply the description, reviews,
                        // track listing, similar products and lists read below.
                        ItemSearchRequest1.ResponseGroup = new string[] { "Medium", "Reviews", "Tracks", "Similarities", "ListmaniaLists" };
                        ItemSearchRequest1.SearchIndex = "Music";
                        ItemSearchRequest1.Artist = normalise(Artist);
                        ItemSearchRequest1.Title = normalise(Album);

                        Program.DoDebug("Searching for " + Artist + " / " + Album + " extra info ...");

                        wait1Second();

                        ItemSearch1.Request = new AmazonWebService.ItemSearchRequest[] { ItemSearchRequest1 };

                        AmazonWebService.ItemSearchResponse ItemSearchResponse = amazonService.ItemSearch(ItemSearch1);
                        if (ItemSearchResponse == null)
                        {
                            throw new Exception("Server Error - no response recieved!");
                        }

                        AmazonWebService.Items[] arrayOfItems = ItemSearchResponse.Items;
                        if (arrayOfItems == null)
                        {
                            throw new Exception("Server Error - empty response!");
                        }

                        if (arrayOfItems[0].Request.Errors != null)
                        {
                            throw new Exception(arrayOfItems[0].Request.Errors[0].Message);
                        }

                        if (arrayOfItems != null)
                        {
                            // Only the first item of the first Items group is used: both loops end
                            // with an unconditional break after one pass.
                            foreach (AmazonWebService.Items Items in arrayOfItems)
                            {
                                if (Items == null)
                                    break;
                                AmazonWebService.Item[] arrayOfItem = Items.Item;
                                if (arrayOfItem == null)
                                    break;
                                foreach (AmazonWebService.Item Item in arrayOfItem)
                                {
                                    // similar albums
                                    AmazonWebService.SimilarProductsSimilarProduct[] s = Item.SimilarProducts;
                                    // SimilarProducts only says that similar albums exist; the
                                    // list itself comes from a second request made by
                                    // makeListLinks for this item's ASIN.
                                    if (s != null)
                                    {
                                        details += "\n<div class=grp><b>Peers:</b>\n<ul>";
                                        details += makeListLinks(Item.ASIN);
                                        details += "\n</ul>\n</div>";
                                    }
                                    // LISTMANIA!
                                    AmazonWebService.ListmaniaListsListmaniaList[] l = Item.ListmaniaLists;
                                    if (l != null)
                                    {
                                        details += "\n<div class=grp><b>Lists:</b>\n<ul>";
                                        foreach (AmazonWebService.ListmaniaListsListmaniaList ll in l)
                                        {
                                            if (ll != null)
                                            {
                                                // Lists with an empty name are left out; the rest
                                                // link to the list page on the same regional Amazon
                                                // server chosen in Program.AB.
                                                if (ll.ListName != "")
                                                {
                                                    string url = "http://www.amazon" + Program.AB.AmazonServer + "/exec/obidos/tg/listmania/list-browse/-/" + ll.ListId;
                                                                                                        
                                                    details += "\n<li><a " + clickLinkAttributes(url) + ">" + htmlText(ll.ListName) + "</a></li>";
                                                }
                                                
                                            }
                                        }
                                        details += "\n</ul>\n</div>";
                                    }
                                    // Track listings
                                    AmazonWebService.TracksDisc[] t = Item.Tracks;
                                    if (t != null)
                                    {
                                        // The track block is wrapped in HTML comment markers,
                                        // TRACKS_START and TRACKS_END, so that it can be located
                                        // as one unit within the details text.
                                        details += "\n<!--TRACKS_START-->\n<div class=tracks><b>Tracks:</b>\n<ul>\n";
                                        foreach (AmazonWebService.TracksDisc d in t)
                                        {
                                            if (d != null)
                                            {
                                                AmazonWebService.TracksDiscTrack[] track = d.Track;
                                                if (track != null)
                                                {
                                                    // Overwritten for each disc that has tracks, so the
                                                    // result is the count of the last such disc, not a
                                                    // total: discs of 10 and 12 tracks give 12.
                                                    trackCount = track.Length;
                                                    foreach (AmazonWebService.TracksDiscTrack td in track)
                                                    {
                                                        if (td != null)
                                                        {
                                                            // Each line shows the track number from the response
                                                            // in brackets followed by the HTML-encoded track
                                                            // title.
                                                            details += string.Format("\n<li>[{0}] {1}</li>", td.Number, htmlText(td.Value));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        details += "\n</ul>\n</div><!--TRACKS_END-->\n";
                                    }
                                    AmazonWebService.EditorialReview[] editorialReviews = Item.EditorialReviews;
                                    if (editorialReviews != null)
                                    {
                                        foreach (AmazonWebService.EditorialReview review in editorialReviews)
                                        {
                                            if (review != null)
                                            {
                                                try
                                                {
                                                    // A review whose fields cannot be read is skipped by
                                                    // the empty catch, leaving the reviews already added
                                                    // in place.
                                                    reviewtext += "<b>" + htmlText(review.Source) + "</b><br>" + htmlText(review.Content) + "<br><br>";
                                                }
                                                catch { ;}
                                            }
                                        }
                                    }
                                    AmazonWebService.CustomerReviews cr = Item.CustomerReviews;
                                    if (cr != null)
                                    {
                                        AmazonWebService.Review[] rs = cr.Review;
                                        if (rs != null)
                                        {
                                            foreach (AmazonWebService.Review review in rs)
                                            {
                                                if (review != null)
                                                {
                                                    try
                                                    {
                                                        // One star image per rating point, so a rating of 4
                                                        // puts four astar.gif images before the summary.
                                                        for (int st = 0; st < review.Rating; st++)
                                                        {
                                                            reviewtext += "<img src='astar.gif'>";
                                                        }
                                                        reviewtext += " <b>" + htmlText(review.Summary) + "</b><br>" + htmlText(review.Content) + "<br><br>";
                                                    }
                                                    catch { ;}
                                                }
                                            }
                                        }
                                        // Appended once after all customer reviews, even when the
                                        // review array itself is missing.
                                        reviewtext += "<i>Average Customer Rating : " + cr.AverageRating.ToString() + "</i> ";
                                    }
                                    // The buy line shows the list price, plus the lowest new price
                                    // in parentheses when the service gives one.
                                    if (Item.DetailPageURL != "")
                                    {
                                        // Main amazon link
                                        details += "<hr><div>Buy on <a " + clickLinkAttributes(Item.DetailPageURL) + ">Amazon</a> for " + htmlText(Item.ItemAttributes.ListPrice.FormattedPrice);
                                        if (Item.OfferSummary.LowestNewPrice.FormattedPrice != "")
                                        {
                                            details += " (" + htmlText(Item.OfferSummary.LowestNewPrice.FormattedPrice) + ")";
                                        }
                                        details += "</div>";
                                    }
                                    break;
                                }
                                break;
                            }
                        }
                        amazonService.Dispose();
                    }
                }
                catch (Exception e)
                {
                    Program.DoDebug(e.Message);
                }
            }
            catch (System.Threading.ThreadAbortException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                Program.DoDebug("GetExtraInfo EXCEPTION: " + e.Message);
            }
        }
        /// <summary>
        /// Returns x re-encoded through Windows code page 1251 and decoded as ASCII, so the result
        /// holds only ASCII characters; any byte outside ASCII comes back as '?'. Null or empty
        /// input gives "", and if the code page cannot be loaded the input is returned unchanged.
        /// </summary>
        private static string normalise(string x)
        {
            string retStr;
            try
            {
                if ((x == null) || (x == ""))
                    return "";

                byte[] codes;

                codes = System.Text.Encoding.GetEncoding(1251).GetBytes(x);
                retStr = System.Text.Encoding.ASCII.GetString(codes);

                return retStr;
            }
            catch
            {
                return x;
            }
        }

        private static string htmlText(string text)
        {
            return WebUtility.HtmlEncode(text);
        }

        /// <summary>
        /// Builds the attributes of a link that opens in a new window and whose click is handed to
        /// window.external.ClickLink, the hosting application's script object. The click handler
        /// returns that call's result, which decides whether the browser's own navigation goes
        /// ahead. The URL is HTML-encoded for href; for onClick it is first escaped with jsString
        /// for the single-quoted script literal and the whole handler is then HTML-encoded for the
        /// attribute.
        /// </summary>
        private static string clickLinkAttributes(string url)
        {
            return "href=\"" + htmlText(url) + "\" target=\"_blank\" onClick=\"" + htmlText("return window.external.ClickLink('" + jsString(url) + "')") + "\"";
        }

        private static string jsString(string value)
        {
            if (value == null)
                return "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in value)
            {
                if (c == '\\' || c == '\'' || c == '"' || c < 0x20 || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Replaces each of the nine characters Windows forbids in file names with an underscore,
        /// so "AC/DC: Live?" becomes "AC_DC_ Live_". Since slashes are replaced too, the result
        /// always stays a single name inside the Covers folder.
        /// </summary>
        static string tofilename(string fromFile)
        {
            return fromFile.Replace('\\', '_').Replace('/', '_').Replace(':', '_').Replace('*', '_').Replace('?', '_').Replace('"', '_').Replace('<', '_').Replace('>', '_').Replace('|', '_');
        }

        /// <summary>
        /// Any download or decoding failure propagates; GetCover and GetCovers catch it.
        /// </summary>
        internal static Image GetImageFromURL(string url)
        {
            // A bitmap read from a stream needs that stream for as long as it lives, so a copy is
            // returned and the download is closed.
            using (WebClient wc = new WebClient())
            using (Stream s = wc.OpenRead(url))
            using (Bitmap bmp = new Bitmap(s))
            {
                return new Bitmap(bmp);
            }
        }

        /// <summary>
        /// Collects up to 30 images for an album by searching twice: first with artist and title,
        /// then with the artist alone. Images from both passes go into one array in the order they
        /// arrive, and unused slots stay null. A failure in one pass is swallowed and the other
        /// pass still runs.
        /// </summary>
        public  Image[] GetCovers(string Artist, string Album)
        {
            Image bmp = null;
            // Index of the last filled slot; it starts at -1 so the first image lands at index 0.
            int n = -1;
            Image[] Covers = new Image[30];

            for (int pass = 0; pass < 2; pass++)
            {
                try
                {
                    using (AmazonWebService.AWSECommerceService amazonService = new AmazonWebService.AWSECommerceService())
                    {
                        amazonService.Url = webServiceUrl;

                        AmazonWebService.ItemSearch ItemSearch1 = new AmazonWebService.ItemSearch();
                        AmazonWebService.ItemSearchRequest ItemSearchRequest1 = new AmazonWebService.ItemSearchRequest();

                        ItemSearch1.SubscriptionId = amazonSubscriptionID;

                        ItemSearchRequest1.ResponseGroup = new string[] { "Images" };
                        ItemSearchRequest1.SearchIndex = "Music";

                        // The second pass leaves the title empty, which widens the search to
                        // everything by the artist, so it adds covers beyond the exact album.
                        if (pass == 0)
                        {
                            ItemSearchRequest1.Artist = normalise(Artist);
                            ItemSearchRequest1.Title = normalise(Album);
                        }
                        else
                            if (pass == 1)
                            {
                                ItemSearchRequest1.Artist = normalise(Artist);
                                ItemSearchRequest1.Title = "";
                            }

                        Program.DoDebug("Searching for " + ItemSearchRequest1.Artist + " / " + ItemSearchRequest1.Title + " album art ...");

                        wait1Second();

                        ItemSearch1.Request = new AmazonWebService.ItemSearchRequest[] { ItemSearchRequest1 };

                        AmazonWebService.ItemSearchResponse ItemSearchResponse = amazonService.ItemSearch(ItemSearch1);
                        if (ItemSearchResponse == null)
                        {
                            throw new Exception("Server Error - no response recieved!");
                        }

                        AmazonWebService.Items[] arrayOfItems = ItemSearchResponse.Items;
                        if (arrayOfItems == null)
                        {
                            throw new Exception("Server Error - empty response!");
                        }

                        if (arrayOfItems[0].Request.Errors != null)
                        {
                            throw new Exception(arrayOfItems[0].Request.Errors[0].Message);
                        }

                        if (arrayOfItems != null)
                        {
                            foreach (AmazonWebService.Items Items in arrayOfItems)
                            {
                                if (Items != null)
                                {
                                    AmazonWebService.Item[] arrayOfItem = Items.Item;
                                    if (arrayOfItem != null)
                                    {
                                        foreach (AmazonWebService.Item Item in arrayOfItem)
                                        {
                                            bmp = null;
                                            // Here the largest available image is always
                                            // preferred, whatever the large-artwork setting that
                                            // GetCover follows.
                                            if (Item.LargeImage.URL != null)
                                            {
                                                bmp = GetImageFromURL(Item.LargeImage.URL);
                                            }
                                            else if (Item.MediumImage.URL != null)
                                            {
                                                bmp = GetImageFromURL(Item.MediumImage.URL);
                                            }
                                            else if (Item.SmallImage.URL != null)
                                            {
                                                bmp = GetImageFromURL(Item.SmallImage.URL);
                                            }
                                            if (bmp != null)
                                            {
                                                n++;
                                                Covers[n] = bmp;
                                            }
                                        }
                                    }
                                }
                                // Checked after each Items group: once slot 29 is filled, no
                                // further groups of this pass are read.
                                if (n >= 29)
                                    break;
                            }
                        }
                        amazonService.Dispose();
                    }
                }
                catch { }
            }
            return Covers;
        }
        /// <summary>
        /// Spaces requests at least one second apart: if the last one was 300 ms ago it sleeps 700
        /// ms, and if it was over a second ago it returns at once. The timestamp is then set to the
        /// current time, so the next call measures from this one.
        /// </summary>
        private static void wait1Second()
        {
            TimeSpan diff = DateTime.Now.Subtract(lastLookup);
            if (diff.TotalMilliseconds < 1000)
            {
                int sleepTime = 1000 - (int)diff.TotalMilliseconds;
                Program.DoDebug("^^^ WAIT " + sleepTime.ToString() + "ms");
                System.Threading.Thread.Sleep(sleepTime);
            }
            lastLookup = DateTime.Now;

        }

        /// <summary>
        /// Runs the shared dispose logic and tells the garbage collector the finalizer need not run
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records that disposal happened; the disposing argument is not used, since the
        /// instance holds nothing to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            disposed = true;
        }

        /// <summary>
        /// Runs only when Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~ArtworkManager()
        {
            Dispose(false);
        }
    }
}
