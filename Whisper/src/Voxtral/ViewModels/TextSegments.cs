/*
 * Gives an iTextHost a new MutableSegment that raises its update notifications on the given
 * dispatcher.
 */
using System.Windows.Controls;
using EngineCommon.Views;

namespace Voxtral.ViewModels
{
    public static class TextSegments
    {
        public static iMutableTextSegment createSegment(this iTextHost textHost, System.Windows.Threading.Dispatcher dispatcher)
        {
            return new MutableSegment(dispatcher, textHost);
        }
    }
}
