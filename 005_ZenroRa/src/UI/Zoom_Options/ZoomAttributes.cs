/*
 * Maps each zoom option value to a pair of strings: a readable label and a short command token.
 * The enum's prefixes sort its values into four families: direction, row type, parent position and
 * symmetry. A single static switch maps each value on its own, and nothing is stored between
 * calls.
 */
namespace ZenroRa.UI.Zoom_Options {
    public class ZoomAttributes {

        /// <summary>
        /// The prefix alone marks a value's family. Any member can be passed wherever an Attributes
        /// is expected, so nothing limits a caller to one family.
        /// </summary>
        public enum Attributes {
            // Zoom In or Out
            DIRECTION_ZOOMIN,
            DIRECTION_ZOOMOUT,

            // Zoom Type - what does the list of rows include
            TYPE_CHILDREN,
            TYPE_LEAVES,
            TYPE_DESCENDANTS,
            TYPE_PARENT,
            TYPE_ROOT,

            // Where to position the current parent ("Keep parent" ...)
            PARENT_TOP,
            PARENT_BOTTOM,
            PARENT_NONE,

            // Symmetric
            SYMMETRIC_TRUE,
            SYMMETRIC_FALSE,
        }


        /// <summary>
        /// Returns (label, token) for one value. For example, PARENT_TOP gives ("Keep Parent Top",
        /// "top") and SYMMETRIC_FALSE gives ("Asymmetric", "false").
        /// </summary>
        public static System.Tuple<string, string> getName(Attributes eZoomAttribute) {

            // These "Unknown" defaults are never returned, because every declared member sets both
            // strings and any other value throws.
            string sName = "Unknown";
            string sDataCmd = "Unknown";

            switch (eZoomAttribute) {

                case Attributes.DIRECTION_ZOOMIN:
                    sName = "Zoom In";
                    sDataCmd = "zoomInEnhanced";
                    break;
                case Attributes.DIRECTION_ZOOMOUT:
                    sName = "Zoom Out";
                    sDataCmd = "zoomOutEnhanced";
                    break;


                case Attributes.PARENT_BOTTOM:
                    sName = "Keep Parent Bottom";
                    sDataCmd = "bottom";
                    break;
                case Attributes.PARENT_TOP:
                    sName = "Keep Parent Top";
                    sDataCmd = "top";
                    break;
                case Attributes.PARENT_NONE:
                    sName = "Keep Parent None";
                    sDataCmd = "none";
                    break;


                case Attributes.SYMMETRIC_FALSE:
                    sName = "Asymmetric";
                    sDataCmd = "false";
                    break;
                case Attributes.SYMMETRIC_TRUE:
                    sName = "Symmetric";
                    sDataCmd = "true";
                    break;


                case Attributes.TYPE_CHILDREN:
                    sName = "Children";
                    sDataCmd = "children";
                    break;
                case Attributes.TYPE_DESCENDANTS:
                    sName = "Descendants";
                    sDataCmd = "descendants";
                    break;
                case Attributes.TYPE_LEAVES:
                    sName = "Leaves";
                    sDataCmd = "leaves";
                    break;
                case Attributes.TYPE_PARENT:
                    sName = "Parent";
                    sDataCmd = "parent";
                    break;
                case Attributes.TYPE_ROOT:
                    sName = "Root";
                    sDataCmd = "root";
                    break;


                // Reached by an integer cast outside the declared members, such as (Attributes)99.
                // A new member added to the enum without its own case also ends up here at run
                // time.
                default:
                    throw new System.Exception("ZoomAttributes.getName() - unknown type...");
            }

            // Item1 holds the label and Item2 holds the command token.
            return new System.Tuple<string, string>(sName, sDataCmd);
        }
    }
}
