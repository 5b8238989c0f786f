/*
 * Converts the draggable areas that CEF reports for a page into one System.Drawing Region and
 * publishes it through RegionsChanged, only for top-level browsers and never for popups.
 * Rectangles are folded in the order received: a draggable one is unioned in and a non-draggable
 * one is cut out, so later entries win where they overlap. OnDragEnter returns false, which leaves
 * drops to CEF's default handling. Exceptions are logged as warnings, and Dispose detaches all
 * subscribers.
 */
using CefSharp;
using CefSharp.Enums;
using PrivacyCore;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace antitrack_standalone_wpf.CefHelpers
{
    public class CefDragHandler : IDragHandler, IDisposable
    {
        #region events
        /// <summary>
        /// Subscribers receive null, not an empty Region, when CEF reports no regions or a null
        /// list.
        /// </summary>
        public event Action<Region> RegionsChanged;
        #endregion

        #region methods of interface IDragHandler
        bool IDragHandler.OnDragEnter(IWebBrowser browserControl, IBrowser browser, IDragData dragData, DragOperationsMask mask)
        {
            return false;
        }
        void IDragHandler.OnDraggableRegionsChanged(IWebBrowser browserControl, IBrowser browser, IFrame frame, IList<DraggableRegion> regions)
        {
            try
            {
                if (browser != null)
                {
                    if (browser.IsPopup == false)
                    {
                        // Stays null unless at least one region is reported, so null is what
                        // reaches RegionsChanged for an empty list.
                        Region WindowRegions = null;
                        if (regions != null && regions.Count > 0)
                        {
                            foreach (DraggableRegion Region in regions)
                            {
                                // Example: draggable (0,0,800,30) then non-draggable
                                // (700,0,100,30) gives a 700 by 30 strip at the top left that can
                                // be dragged.
                                var RegionRectangle = new Rectangle(Region.X,
                                                                    Region.Y,
                                                                    Region.Width,
                                                                    Region.Height);
                                // A first region that is not draggable starts an empty region.
                                if (WindowRegions == null)
                                    WindowRegions = new Region(Region.Draggable == true ? RegionRectangle : Rectangle.Empty);
                                else
                                {
                                    if (Region.Draggable == true)
                                        WindowRegions.Union(RegionRectangle);
                                    else
                                        WindowRegions.Exclude(RegionRectangle);
                                }
                            }// end of foreach
                        }
                        RegionsChanged?.Invoke(WindowRegions);
                    }// end of if
                }// end of if
            }// end of try
            catch (Exception ex)
            {
                // Errors are only logged, so a failed update raises no event and the previous
                // region stays in effect for subscribers.
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Warn(ex);
            }
        }// end of method OnDraggableRegionsChanged
        #endregion

        #region IDisposable
        public void Dispose()
        {
            // Clears the event so this handler no longer holds references to its subscribers.
            RegionsChanged = null;
        }// end of method Dispose
        #endregion

    }// end of class CefDragHandler
}
