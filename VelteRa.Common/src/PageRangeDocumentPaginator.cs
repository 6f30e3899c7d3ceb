/*
 * Presents a contiguous range of another paginator's pages as a paginator of its own. The
 * constructor turns the 1-based range into zero-based indexes, GetPage offsets each request by the
 * start index, and size and source pass through to the wrapped paginator.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;

namespace VelteRa.Common
{
    public class PageRangeDocumentPaginator : DocumentPaginator
    {
        private int _startIndex;
        private int _endIndex;
        private DocumentPaginator _paginator;

        public PageRangeDocumentPaginator(DocumentPaginator paginator, PageRange pageRange)
        {
            _startIndex = pageRange.PageFrom - 1;
            _endIndex = pageRange.PageTo - 1;
            _paginator = paginator;

            // Clamps the end to the last page: PageFrom 3, PageTo 20 on a 10-page document gives
            // indexes 2 to 9, so pages 3 to 10.
            _endIndex = Math.Min(_endIndex, _paginator.PageCount - 1);
        }

        public override int PageCount
        {
            get
            {
                // A start past the document, or after the end, yields 0. Otherwise PageFrom 3 and
                // PageTo 5 give 4 - 2 + 1 = 3.
                if (_startIndex > (_paginator.PageCount - 1))
                {
                    return 0;
                }
                if (_startIndex > _endIndex)
                {
                    return 0;
                }

                return _endIndex - _startIndex + 1;
            }
        }

        public override System.Windows.Size PageSize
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
            get { return _paginator.Source; }
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            // Local page 0 maps to the start index, so for PageFrom 3 it returns the wrapped third
            // page.
            return _paginator.GetPage(pageNumber + _startIndex);
        }

        public override bool IsPageCountValid
        {
            get
            {
                return true;
            }
        }
    }
}
