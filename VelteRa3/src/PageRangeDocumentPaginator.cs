/*
 * Exposes only a one-based, inclusive page range of another DocumentPaginator, so that page 0 of
 * this paginator is the first page of the range. The constructor turns the range into zero-based
 * indices and clamps the end to the inner paginator's last page. PageCount is derived from those
 * indices, and GetPage shifts each request by the start index. PageSize and Source pass straight
 * through to the inner paginator.
 */
using EldaTo.Visual;
using EldaTo.Log;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Drawing.Printing;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Documents;
using System.Printing;
using EldaTo.Toolbox;


namespace VelteRa3
{
    /// <summary>
    /// PageRangeDocumentPaginator
    /// </summary>
    public class PageRangeDocumentPaginator : DocumentPaginator
    {
        private int _startIndex;
        private int _endIndex;
        private DocumentPaginator _paginator;

        /// <summary>
        /// Example: PageFrom 3 and PageTo 10 on a 5-page document give start 2 and an end clamped
        /// to 4, so PageCount is 3 and GetPage(0) returns inner page 2.
        /// </summary>
        public PageRangeDocumentPaginator(DocumentPaginator paginator, PageRange pageRange)
        {
            _startIndex = pageRange.PageFrom - 1;
            _endIndex = pageRange.PageTo - 1;
            _paginator = paginator;
            _endIndex = Math.Min(_endIndex, _paginator.PageCount - 1);
        }

        public override int PageCount
        {
            get
            {
                // If the start lies beyond the last page, or after the clamped end, the range is
                // empty and the count is 0.
                if (_startIndex > _paginator.PageCount - 1)
                    return 0;

                if (_startIndex > _endIndex)
                    return 0;

                return _endIndex - _startIndex + 1;
            }
        }

        public override Size PageSize
        {
            get
            {
                return _paginator.PageSize;
            }
            set
            {
                _paginator.PageSize = value;
            }
        }

        public override IDocumentPaginatorSource Source
        {
            get
            {
                return _paginator.Source;
            }
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            // The caller is expected to pass numbers from 0 to PageCount - 1; the offset turns
            // them into inner page numbers.
            return _paginator.GetPage(pageNumber + _startIndex);
        }

        public override bool IsPageCountValid
        {
            get
            {
                // Reports true whatever the inner paginator reports.
                return true;
            }
        }
    }

}
