/*
 * Links search requesters to search providers. InvokeSearch raises SearchForEvent through an
 * asynchronous delegate call, so every subscribed client gets the search string and code.
 * SubscribeServer stores one pair of callbacks for results and for completion. SearchResult
 * carries one hit, which is either tied to a device or is a free caption item with its own image
 * and texts.
 */
using System.Linq;
namespace DataNetBase.SearchEngine
{
    using System;
    using System.Drawing;
    using DataNetBase.Devices;

    public class Search
    {
        public ReportSearchResultDelegate ReportSearchResult;
        public DoneSearchingDelegate DoneSearching;
        SearchForDelegate AsyncSearchFor;

        public event SearchForDelegate SearchForEvent;

        public int NumberOfSubscribers
        {
            get { return this.SearchForEvent.GetInvocationList().Count(); }
        }

        public void SubscribeClient(SearchForDelegate SearchFor)
        {
            // The event receives a new delegate that wraps SearchFor.Invoke, not the SearchFor
            // instance itself.
            SearchForEvent += new SearchForDelegate(SearchFor.Invoke);
        }

        /// <summary>
        /// Each call replaces the previously stored pair with new delegates that wrap the given
        /// ones.
        /// </summary>
        public void SubscribeServer(ReportSearchResultDelegate ReportSearchResult, DoneSearchingDelegate DoneSearching)
        {
            this.ReportSearchResult = new ReportSearchResultDelegate(ReportSearchResult.Invoke);
            this.DoneSearching = new DoneSearchingDelegate(DoneSearching.Invoke);
        }

        public void InvokeSearch(string SearchString, string SearchCode)
        {
            if (SearchForEvent != null)        // if there are no subscribers, the search is ignored
            {
                // This field is overwritten on every call, so it only refers to the latest
                // dispatch.
                AsyncSearchFor = new SearchForDelegate(AsyncInvokeSearch);
                // BeginInvoke returns at once. The subscribers run later, off the calling thread,
                // and OnSearchFinished is called after AsyncInvokeSearch returns.
                AsyncSearchFor.BeginInvoke(SearchString, SearchCode, new AsyncCallback(OnSearchFinished), null);
            }
        }

        void OnSearchFinished(IAsyncResult result)
        {
            // nothing at the moment.
        }

        void AsyncInvokeSearch(string SearchString, string SearchCode)
        {
            // Calls each subscriber in turn with the same string and code.
            SearchForEvent(SearchString, SearchCode);
        }
    }

    public class SearchResult
    {
        protected GenericDevice _Device;
        public GenericDevice Device
        {
            get { return _Device; }
            set { _Device = value; }
        }

        protected string _SearchCode;
        public string SearchCode
        {
            get { return _SearchCode; }
            set { _SearchCode = value; }
        }
        protected Image _Image;
        public Image Image
        {
            get
            {
                // A device's icon image takes precedence, so a value set through the setter is
                // only returned for results without a device or without an icon box.
                if (Device == null || Device.DeviceIconBox == null)
                    return _Image;
                return Device.DeviceIconBox.Image;
            }
            set { _Image = value; }
        }

        protected string _Title;
        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        protected string _Subtitle;
        public string Subtitle
        {
            get { return _Subtitle; }
            set { _Subtitle = value; }
        }

        protected string _Description;
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        public string Name
        {
            get
            {
                // Device results are named by type name plus serial number; for example, type
                // Logger with serial 42 gives Logger42. Results without a device use the static
                // CaptionItemNumber value, shared across all instances.
                if (this.Device == null)
                    return "CaptionItem" + CaptionItemNumber.ToString();
                else
                    return this.Device.DeviceTypeName + this.Device.SerialNumber.ToString();
            }
        }

        protected string _FoundText;
        public string FoundText
        {
            get { return _FoundText; }
            set { _FoundText = value; }
        }

        static protected int CaptionItemNumber;
        public object Tag;

        public SearchResultClickedDelegate SearchResultClicked;


        public SearchResult(Image Image, string Title, string Subtitle, string Description, string FoundText)
        {
            this.Image = Image;
            this.Title = Title;
            this.Subtitle = Subtitle;
            this.Description = Description;
            this.FoundText = FoundText;
        }

        public SearchResult(GenericDevice Device, string FoundText, string SearchCode)
        {
            this.Device = Device;
            this.FoundText = FoundText;
            this.SearchCode = SearchCode;
            // Without a device, the title stays null.
            if (Device != null)
                this.Title = Device.ToString();
        }

        public SearchResult()
        {
        }
    }
}
