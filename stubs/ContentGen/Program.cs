// Stand-in for MonoGame's content pipeline (mgcb, mgfxc), which does not run on these machines, and for the game's art,
// sounds and shaders, which the project does not hold: writes placeholder content for every name the game loads.
// - Texture2D: a blank white PNG (ContentManager reads <name>.png when <name>.xnb is missing), but for the palette
//   texture voxeltex: VoxelUtil.defaultPalette, each index where VoxelUtil.defaultTexturePalette looks it up.
// - SoundEffect: a silent XNB. Song: an XNB naming a silent Ogg Vorbis beside it (made with Debian's oggenc).
// - MyEffect: an MGFX effect XNB with the parameters and techniques MyEffect.cs looks up; each technique is one pass
//   of one plain GLSL pair (position x world x view x projection, colour = g_MeshTexture x a plain light from the
//   vertex normal; a mesh without normals is drawn unlit). The game's meshes carry no vertex colour.
// Run once from the top of the repository, and commit the output:
//   dotnet run --project stubs/ContentGen -- src/Content
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ContentGen
{
	class Program
	{
		// CoreHeart.cs: heart/<sound_name> (SoundEffect) and heart/<image_name> (Texture2D)
		static string[] heartSounds = {
			"bear", "boar-cry1", "cat-cry1", "cow", "dog1", "elephant2", "goat-cry1", "lion2", "pig", "rabbit",
			"sea-lion1", "sheep-cry1", "chick-cry1", "chicken-cry1", "crow", "eagle", "emu", "peacock", "penguin", "frog",
			"zombie-voice2", "bicycle-bell1", "cannon2", "car-engine", "locomotive", "robot-footstep2", "submarine", "telephone", "ufo",
		};
		static string[] heartIcons = {
			"bear", "boar", "cat", "cow", "dog", "elephant", "goat", "lion", "pig", "rabbit",
			"sea-lion", "sheep", "chick", "chicken", "crow", "eagle", "emu", "peacock", "penguin", "frog",
			"zombie", "bicycle", "cannon", "car", "locomotive", "robot", "submarine", "telephone", "ufo",
		};

		// Game1.cs: the sound effects and songs
		static string[] sounds = {
			"se/cursor8", "se/cancel1", "se/decision24", "se/gacha", "se/hyun1", "se/gachanew", "se/decision7",
			"se/punch-middle2", "se/highspeed-movement1", "se/grap1", "se/magic-flame1",
		};
		static string[] songs = {
			"bgm/rodeo", "bgm/clear", "bgm/wakuwaku", "bgm/ready", "bgm/orbits", "bgm/lets_study",
		};

		// Every other Texture2D name loaded by Content.Load / Utils.ContentLoad
		static string[] textures = {
			// Game1, StageTitle, StageLoader (and Title: Content/Title + splash), VoxelRoom
			"voxeltex", "font", "corner", "waku", "Title/title", "Title/splash",
			// ControllerFactory, MenuObject, StageTitle, StageFriends, FileMenu, StageGarden(Multi), StageFrog, StageRunBase,
			// StageRogue, TeamMenu, EditPalette, ModelView, RecIcon
			"ui/btn_close", "ui/checkbox_on", "ui/checkbox_off",
			"ui/menu", "ui/emm_viewmode", "ui/emm_save", "ui/emm_load", "ui/emm_shopload", "ui/emm_netsave", "ui/emm_netload",
			"ui/emm_exit", "ui/movemode", "ui/undo", "ui/emm_clear", "ui/gm_start", "ui/gm_select", "ui/gm_exit",
			"ui/emm_revert", "ui/emm_edit", "ui/emm_export", "ui/emm_qrload", "ui/emm_qrsave",
			"ui/ttm_shop", "ui/ttm_reward", "ui/ttm_reward_wait", "ui/ttm_garden", "ui/ttm_friends", "ui/ttm_rogue",
			"ui/ttm_runner", "ui/ttm_frogger", "ui/ttm_battlefield", "ui/ttm_create", "ui/ttm_setting", "ui/ttm_gallery",
			"ui/arrow_left", "ui/arrow_right", "ui/btn_target_change", "ui/btn_pause", "ui/btn_play", "ui/btn_rec",
			"ui/btn_customize", "ui/btn_backpack", "ui/btn_weapon", "ui/btn_missile", "ui/btn_wand", "ui/btn_up", "ui/btn_down",
			"ui/core_heart", "ui/btn_em_border", "ui/copy", "ui/paste", "ui/rot_l", "ui/rot_r", "ui/gimbal",
			"ui/btn_em_emit_off", "ui/btn_em_emit", "ui/btn_em_life_off", "ui/btn_em_life", "ui/btn_em_scaling_off",
			"ui/btn_em_scaling", "ui/btn_em_force_off", "ui/btn_em_force", "ui/btn_tree", "ui/emm_normalize",
			"ui/emm_mirrorcopy", "ui/plus",
			// ControllerFactory, StageGardenEdit, ToggleIcon3D, StageRun, EditPalette
			"EditMenu/sliderup", "EditMenu/sliderdown", "EditMenu/sliderleft", "EditMenu/sliderright", "EditMenu/largepin",
			"EditMenu/rar", "EditMenu/lar", "EditMenu/iconselected", "EditMenu/et_paint", "EditMenu/iconvoxel2",
			"EditMenu/btn_down", "EditMenu/btn_up", "EditMenu/et_hammer", "EditMenu/btn",
			"EditMenu/iconvoxel", "EditMenu/iconvoxelf", "EditMenu/et_paint_color", "EditMenu/et_palette", "EditMenu/et_setting",
			"EditMenu/iconuserpal", "EditMenu/et_saw", "EditMenu/fb_core", "EditMenu/fb_motion", "EditMenu/fb_rot",
			"EditMenu/fb_slide", "EditMenu/fb_spring", "EditMenu/fb_swing", "EditMenu/fb_aim", "EditMenu/fb_emit",
			"EditMenu/fb_weapon", "EditMenu/fb_switch", "EditMenu/fb_switch_timer", "EditMenu/fb_switch_status",
			"EditMenu/hopping", "EditMenu/axis_select", "EditMenu/axis_select2", "EditMenu/wpn_1", "EditMenu/wpn_2",
			"EditMenu/light_on", "EditMenu/light_off",
			// EditPalette
			"label/str_select_func_cell", "label/str_select_function", "label/str_select_joint_type",
			"label/str_select_emit_type", "label/str_select_switch_type", "label/str_joint", "label/str_rotate",
			"label/str_spring", "label/str_slide", "label/str_aim", "label/str_aim_ud", "label/str_aim_lr", "label/str_emit",
			"label/str_switch", "label/str_bullet", "label/str_particle", "label/str_heart", "label/str_turn",
			"label/str_speed", "label/str_interval", "label/str_scatter", "label/str_width", "label/str_oneside",
			"label/str_phase", "label/str_hard", "label/str_rebound", "label/str_gimbal", "label/str_life",
			"label/str_scaling", "label/str_random", "label/str_sustain_start", "label/str_sustain_end",
			"label/str_gravity", "label/str_friction", "label/str_wind", "label/str_timer", "label/str_cycle",
			"label/str_on_time", "label/str_off_time", "label/str_status", "label/str_idle", "label/str_run",
			"label/str_back", "label/str_turn_Left", "label/str_turn_Right",
			// StageRun.stageSet button_tex
			"run/stage1", "run/stage2", "run/stage3", "run/stage4", "run/stage5", "run/stage6", "run/stage7", "run/stage8",
			// FileMenu: Shop.GetShopIcon(i) + "_s" for the offline shop list (bnr1..bnr4)
			"bnr/bnr1", "bnr/bnr2", "bnr/bnr3", "bnr/bnr4", "bnr/bnr1_s", "bnr/bnr2_s", "bnr/bnr3_s", "bnr/bnr4_s",
			// RgPack.getTex: the item models of RgObj.obj_tab_org without ".txt"
			"rg/gold", "rg/ration", "rg/fruit", "rg/armor", "rg/weapon", "rg/arrow", "rg/scroll", "rg/potion", "rg/wand",
			"rg/ring", "rg/amulet",
			// StageBattleField: FieldSet button_tex
			"bf/field1", "bf/field2",
		};

		static string outDir;

		static void Main(string[] args)
		{
			outDir = args.Length > 0 ? args[0] : "src/Content";

			var names = new List<string>(textures);
			// StageGardenEdit: "EditMap/srf_" + i for SURFACE values from PEN.Surface + 1 (2) to SURFACE.MAX - 1 (9)
			for (int i = 2; i <= 9; ++i)
			{
				names.Add("EditMap/srf_" + i);
			}
			foreach (var n in heartIcons)
			{
				names.Add("heart/" + n + "_icon");
			}
			foreach (var n in names)
			{
				int w = 4, h = 4;
				if (n == "font")
				{
					// Game1.DrawSpriteString*: 32x32 cells, 16 a row, characters 32..127 and 96 more with '\t' (12 rows)
					w = 16 * 32; h = 12 * 32;
				}
				else if (n == "corner")
				{
					// Utils: 12 px corner and edge parts at 0 and 12
					w = 24; h = 24;
				}
				if (n == "voxeltex")
					WritePalettePng(n + ".png");
				else
					WritePng(n + ".png", w, h, null);
			}

			var seNames = new List<string>(sounds);
			foreach (var n in heartSounds)
			{
				seNames.Add("heart/" + n);
			}
			foreach (var n in seNames)
			{
				Write(n + ".xnb", SoundEffectXnb());
			}

			foreach (var n in songs)
			{
				string file = Path.GetFileName(n) + ".ogg";
				Write(n + ".ogg", SilentOgg());
				Write(n + ".xnb", SongXnb(file, 1000));
			}

			Write("MyEffect.xnb", EffectXnb());
			Console.WriteLine("{0} textures, {1} sound effects, {2} songs, 1 effect written to {3}", names.Count, seNames.Count, songs.Length, outDir);
		}

		static void Write(string name, byte[] data)
		{
			string path = Path.Combine(outDir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, data);
		}

		// A PNG through the Android stand-in's Bitmap (the game's own PNG writer); white where no pixels are given
		static void WritePng(string name, int w, int h, int[] argb)
		{
			string path = Path.Combine(outDir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			if (argb == null)
			{
				argb = new int[w * h];
				Array.Fill(argb, -1);
			}
			var bm = Android.Graphics.Bitmap.CreateBitmap(w, h, Android.Graphics.Bitmap.Config.Argb8888);
			bm.SetPixels(argb, 0, w, 0, 0, w, h);
			bm.WritePng(path);
		}

		// voxeltex: 512x512, palette index i in the 4x4 texels at ((i-1) & 127, (i-1) >> 7) x 4, as
		// VoxelUtil.defaultTexturePalette addresses it (index 0 is empty space, never drawn); the rest white
		static void WritePalettePng(string name)
		{
			const int size = 512;
			var argb = new int[size * size];
			Array.Fill(argb, -1);
			for (int i = 1; i < VelroRa.VoxelUtil.defaultPalette.Length; ++i)
			{
				var c = VelroRa.VoxelUtil.defaultPalette[i];
				for (int k = 0; k < 16; ++k)
				{
					argb[(((i - 1) >> 7) * 4 + k / 4) * size + ((i - 1) & 127) * 4 + k % 4] = c.A << 24 | c.R << 16 | c.G << 8 | c.B;
				}
			}
			WritePng(name, size, size, argb);
		}

		// the MGFX effect key
		static uint Crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; ++k)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			}
			return ~crc;
		}

		//********
		// XNB container (uncompressed, DesktopGL): header, type readers, no shared resources, root object = reader 1
		//********
		static byte[] Xnb(string[] readers, Action<BinaryWriter> payload)
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			w.Write(Encoding.ASCII.GetBytes("XNBd"));
			w.Write((byte)5);			// version
			w.Write((byte)0);			// flags: uncompressed
			w.Write(0);					// file size, set below
			w.Write7BitEncodedInt(readers.Length);
			foreach (var r in readers)
			{
				w.Write(r);
				w.Write(0);
			}
			w.Write7BitEncodedInt(0);	// shared resources
			w.Write7BitEncodedInt(1);	// root object: reader 1
			payload(w);
			w.Flush();
			var b = ms.ToArray();
			BitConverter.GetBytes(b.Length).CopyTo(b, 6);
			return b;
		}

		// 10 ms of silence, 22050 Hz, 16-bit mono PCM
		static byte[] SoundEffectXnb()
		{
			const int rate = 22050, ms = 10;
			int dataSize = rate * ms / 1000 * 2;
			return Xnb(new[] { "Microsoft.Xna.Framework.Content.SoundEffectReader" }, w =>
			{
				w.Write(18);				// WAVEFORMATEX size
				w.Write((ushort)1);			// PCM
				w.Write((ushort)1);			// channels
				w.Write(rate);
				w.Write(rate * 2);			// bytes a second
				w.Write((ushort)2);			// block align
				w.Write((ushort)16);		// bits
				w.Write((ushort)0);			// cbSize
				w.Write(dataSize);
				w.Write(new byte[dataSize]);
				w.Write(0);					// loop start
				w.Write(0);					// loop length
				w.Write(ms);				// duration
			});
		}

		static byte[] SongXnb(string file, int durationMs)
		{
			return Xnb(new[] { "Microsoft.Xna.Framework.Content.SongReader", "Microsoft.Xna.Framework.Content.Int32Reader" }, w =>
			{
				w.Write(file);						// relative to the folder of the .xnb
				w.Write7BitEncodedInt(2);			// Int32Reader
				w.Write(durationMs);
			});
		}

		static byte[] silentOgg;

		// 1 s of silence, 22050 Hz mono, Ogg Vorbis by Debian's oggenc (vorbis-tools); fixed serial for the same bytes each run
		static byte[] SilentOgg()
		{
			if (silentOgg == null)
			{
				string tmp = Path.GetTempFileName();
				var psi = new ProcessStartInfo("oggenc", "-Q --raw --raw-chan=1 --raw-rate=22050 --serial=1 -o \"" + tmp + "\" -");
				psi.RedirectStandardInput = true;
				using (var p = Process.Start(psi))
				{
					p.StandardInput.BaseStream.Write(new byte[22050 * 2]);
					p.StandardInput.Close();
					p.WaitForExit();
					if (p.ExitCode != 0)
					{
						throw new Exception("oggenc failed: " + p.ExitCode);
					}
				}
				silentOgg = File.ReadAllBytes(tmp);
				File.Delete(tmp);
			}
			return silentOgg;
		}

		//********
		// MyEffect: MGFX version 10, OpenGL profile
		//********

		// The numeric parameters in register order (one vec4 register each, four for a matrix) in the cbuffer
		// vs_uniforms_vec4, then the textures. Widths are those MyEffect.cs sets (g_LightAmbient gets Vector4 and Vector3).
		static (string name, int rows, int cols)[] numeric = {
			("g_World", 4, 4), ("g_CameraView", 4, 4), ("g_CameraProj", 4, 4), ("g_LightVP", 4, 4),
			("g_LightDiffuse", 1, 4), ("g_LightAmbient", 1, 4), ("g_fogColor", 1, 4), ("g_SubColor1", 1, 4), ("g_SubColor2", 1, 4),
			("g_PosSub", 1, 3), ("g_CameraPos", 1, 3), ("g_LightDir", 1, 3), ("g_LightPos", 1, 3), ("g_fogCenter", 1, 3),
			("g_Shininess", 1, 1), ("g_fogR1", 1, 1), ("g_fogR2", 1, 1), ("g_FxParam1", 1, 1), ("g_FxParam2", 1, 1), ("g_FxParam3", 1, 1),
			("g_FxVectParam1", 1, 2),
		};
		static string[] texParams = {
			"g_MeshTexture", "g_ShadowMapTexture", "g_NormalMapTexture", "g_TempScreenTexture", "g_MeshTexture2",
		};
		static string[] techniques = {
			"FlatRender", "ShadowMapRender", "ShadowRender", "ShadowRender2", "BlackRender", "BBTextRender", "DrawArcRender",
			"ZDisableRender", "NormalMapRender", "HQRender2D", "RoundEdgeRender", "SpecularRender",
		};

		const string vertexShader =
			"uniform vec4 vs_uniforms_vec4[33];\n" +
			"uniform vec4 posFixup;\n" +
			"attribute vec4 a_position;\n" +
			"attribute vec4 a_normal;\n" +
			"attribute vec4 a_texcoord;\n" +
			"varying vec4 v_color;\n" +
			"varying vec4 v_texcoord;\n" +
			"void main()\n" +
			"{\n" +
			"	mat4 world = mat4(vs_uniforms_vec4[0], vs_uniforms_vec4[1], vs_uniforms_vec4[2], vs_uniforms_vec4[3]);\n" +
			"	mat4 view = mat4(vs_uniforms_vec4[4], vs_uniforms_vec4[5], vs_uniforms_vec4[6], vs_uniforms_vec4[7]);\n" +
			"	mat4 proj = mat4(vs_uniforms_vec4[8], vs_uniforms_vec4[9], vs_uniforms_vec4[10], vs_uniforms_vec4[11]);\n" +
			"	gl_Position = a_position * world * view * proj;\n" +
			"	vec3 n = (vec4(a_normal.xyz, 0.0) * world).xyz;\n" +
			"	float light = length(n) < 0.001 ? 1.0 : 0.6 + 0.4 * dot(normalize(n), normalize(vec3(0.3, -0.5, 0.8)));\n" +
			"	v_color = vec4(light, light, light, 1.0);\n" +
			"	v_texcoord = a_texcoord;\n" +
			"	gl_Position.y = gl_Position.y * posFixup.y;\n" +
			"	gl_Position.xy += posFixup.zw * gl_Position.ww;\n" +
			"	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n" +
			"}\n";

		const string pixelShader =
			"uniform sampler2D ps_s0;\n" +
			"varying vec4 v_color;\n" +
			"varying vec4 v_texcoord;\n" +
			"void main()\n" +
			"{\n" +
			"	gl_FragColor = v_color * texture2D(ps_s0, v_texcoord.xy);\n" +
			"}\n";

		static byte[] EffectXnb()
		{
			var body = new MemoryStream();
			var w = new BinaryWriter(body);

			// constant buffers
			w.Write(1);
			w.Write("vs_uniforms_vec4");
			w.Write((short)(33 * 16));
			w.Write(numeric.Length);
			int reg = 0;
			for (int i = 0; i < numeric.Length; ++i)
			{
				w.Write(i);
				w.Write((ushort)(reg * 16));
				reg += numeric[i].rows == 4 ? 4 : 1;
			}

			// shaders: 0 = vertex, 1 = pixel
			w.Write(2);
			w.Write(true);
			WriteGlsl(w, vertexShader);
			w.Write((byte)0);					// samplers
			w.Write((byte)1);					// cbuffers
			w.Write((byte)0);
			var attributes = new (string name, byte usage)[] { ("a_position", 0), ("a_normal", 3), ("a_texcoord", 2) };
			w.Write((byte)attributes.Length);
			for (int i = 0; i < attributes.Length; ++i)
			{
				w.Write(attributes[i].name);
				w.Write(attributes[i].usage);	// VertexElementUsage
				w.Write((byte)0);				// usage index
				w.Write((short)i);				// location (unused on GL)
			}
			w.Write(false);
			WriteGlsl(w, pixelShader);
			w.Write((byte)1);					// samplers
			w.Write((byte)0);					// Texture2D
			w.Write((byte)0);					// texture slot
			w.Write((byte)0);					// sampler slot
			w.Write(false);						// no sampler state
			w.Write("ps_s0");
			w.Write((byte)numeric.Length);		// parameter: g_MeshTexture
			w.Write((byte)0);					// cbuffers
			w.Write((byte)0);					// attributes

			// parameters
			w.Write(numeric.Length + texParams.Length);
			foreach (var p in numeric)
			{
				w.Write((byte)(p.rows == 4 ? 2 : p.cols == 1 ? 0 : 1));	// Matrix, Scalar, Vector
				w.Write((byte)3);					// Single
				w.Write(p.name);
				w.Write("");						// semantic
				w.Write(0);							// annotations
				w.Write((byte)p.rows);
				w.Write((byte)p.cols);
				w.Write(0);							// elements
				w.Write(0);							// struct members
				for (int i = 0; i < p.rows * p.cols; ++i)
				{
					w.Write(0f);
				}
			}
			foreach (var n in texParams)
			{
				w.Write((byte)3);					// Object
				w.Write((byte)7);					// Texture2D
				w.Write(n);
				w.Write("");
				w.Write(0);
				w.Write((byte)0);
				w.Write((byte)0);
				w.Write(0);
				w.Write(0);
			}

			// techniques: one pass each, shaders 0 and 1, no render states
			w.Write(techniques.Length);
			foreach (var t in techniques)
			{
				w.Write(t);
				w.Write(0);
				w.Write(1);
				w.Write("P0");
				w.Write(0);
				w.Write(0);
				w.Write(1);
				w.Write(false);
				w.Write(false);
				w.Write(false);
			}
			w.Write(Encoding.ASCII.GetBytes("MGFX"));
			w.Flush();

			var b = body.ToArray();
			var fx = new MemoryStream();
			var fw = new BinaryWriter(fx);
			fw.Write(Encoding.ASCII.GetBytes("MGFX"));
			fw.Write((byte)10);					// version
			fw.Write((byte)0);					// OpenGL
			fw.Write((int)Crc32(b));			// effect key
			fw.Write(b);
			fw.Flush();
			var blob = fx.ToArray();

			return Xnb(new[] { "Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework" }, x =>
			{
				x.Write(blob.Length);
				x.Write(blob);
			});
		}

		static void WriteGlsl(BinaryWriter w, string code)
		{
			var bytes = Encoding.ASCII.GetBytes(code);
			w.Write(bytes.Length);
			w.Write(bytes);
		}
	}
}
