/*
 * Flattens ISnapshot implementations into plain Snapshot objects, one at a time or a whole
 * sequence. Only the four shared fields are copied, so extras such as plate text are dropped.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;


namespace ForensicSearchCommon.Models
{
    public class SnapshotSearchConverter
    {
        public static Snapshot ConvertToGeneral(ISnapshot input)
        {
            
            return new Snapshot
            {
                ID = input.ID,
                CameraId = input.CameraId, 
                HighlightTime = input.HighlightTime, 
                HighlightBoundingRect = input.HighlightBoundingRect,
            };
        }

        public static List<Snapshot> ConvertList(IEnumerable<ISnapshot> items)
        {
            // Runs at once into a new list; a null sequence makes Select throw
            // ArgumentNullException.
            return items.Select(ConvertToGeneral).ToList();
        }
    }
}
