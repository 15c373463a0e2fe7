/*
 * Holds the settings for one numbered field: a button texture, a map file, a default unit, an
 * animation type and five unit file names. The two constructors differ only in how unit_files is
 * filled, so a field can use a single unit file or five separate ones.
 */
using Android.Graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa {
    struct FieldSet {
        public int no;
        public string button_tex;
        public string map_file;
        public string default_unit;
        public Character.Creature.BFCreature.ANIM_TYPE atype;
        public string[] unit_files;
        public FieldSet(int no, string button_tex, string map_file, string default_unit, Character.Creature.BFCreature.ANIM_TYPE atype, string f) {
            this.no = no;
            this.atype = atype;
            this.button_tex = button_tex;
            this.map_file = map_file;
            this.default_unit = default_unit;
            // Repeating f into all five slots means unit_files has length five under either
            // constructor, so code reading the slots needs no separate single-file case.
            this.unit_files = new string[] { f, f, f, f, f };
        }
        public FieldSet(int no, string button_tex, string map_file, string default_unit, Character.Creature.BFCreature.ANIM_TYPE atype, string f0, string f1, string f2, string f3, string f4) {
            this.no = no;
            this.atype = atype;
            this.button_tex = button_tex;
            this.map_file = map_file;
            this.default_unit = default_unit;
            // Each of the five files takes its own slot, in the order f0 to f4.
            this.unit_files = new string[] { f0, f1, f2, f3, f4 };
        }
    }
}
