/*
 * Turns a creature's per-part draw calls into one Collada 1.4.1 text file. SetupBuffer must come
 * first to supply the shared vertex and index lists. Each DrawCallBack then appends one geometry
 * and one scene node built from a slice of those lists. Export wraps everything gathered so far in
 * a document and writes it to external storage. Nothing here clears geometries or nodes, so
 * repeated exports keep adding parts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
	//Collada(.dae)書き出し
	//ObjCreature.Initialize(..., exporter)でSetupBuffer、DrawForExporterでパーツ毎にDrawCallBackが呼ばれる
	public class DaeExporter
	{
		/// <summary>
		/// These lists are held by reference and read during each callback.
		/// </summary>
		List<VertexPositionNormalTexture> vBuf;
		List<ushort> iBuf;
		StringBuilder geometries = new StringBuilder();
		StringBuilder nodes = new StringBuilder();

		//頂点・インデックスバッファ（全パーツ共通）
		public void SetupBuffer(List<VertexPositionNormalTexture> vBuf, List<ushort> iBuf)
		{
			this.vBuf = vBuf;
			this.iBuf = iBuf;
		}

		//パーツ１つ分のメッシュとノード
		public void DrawCallBack(Matrix world, ModelCreature model, int no)
		{
			// A callback that arrives before SetupBuffer, or a part with no indices, adds nothing.
			if (vBuf == null || iBuf == null || model.indexNum <= 0)
				return;
			//パーツが使う頂点だけを詰め直す
			var map = new Dictionary<int, int>();
			var verts = new List<VertexPositionNormalTexture>();
			var tris = new StringBuilder();
			// Global indices are renumbered per part; for example, an index slice 7,9,7,12 yields
			// vertices 7, 9 and 12 and the triangle list "0 1 0 2".
			for (int i = model.indexFrom; i < model.indexFrom + model.indexNum; i++)
			{
				int v = iBuf[i];
				int n;
				if (!map.TryGetValue(v, out n))
				{
					n = verts.Count;
					map.Add(v, n);
					verts.Add(vBuf[v]);
				}
				tris.Append(n).Append(' ');
			}
			// Ids are built from no, so two callbacks with the same number would produce matching
			// ids.
			string id = "part" + no;
			var pos = new StringBuilder();
			var nml = new StringBuilder();
			var col = new StringBuilder();
			foreach (var v in verts)
			{
				pos.Append(F(v.Position.X)).Append(' ').Append(F(v.Position.Y)).Append(' ').Append(F(v.Position.Z)).Append(' ');
				nml.Append(F(v.Normal.X)).Append(' ').Append(F(v.Normal.Y)).Append(' ').Append(F(v.Normal.Z)).Append(' ');
				var c = PaletteColor(v.TextureCoordinate);
				col.Append(F(c.R / 255f)).Append(' ').Append(F(c.G / 255f)).Append(' ').Append(F(c.B / 255f)).Append(' ').Append(F(c.A / 255f)).Append(' ');
			}
			var g = geometries;
			g.Append("    <geometry id=\"").Append(id).Append("-mesh\" name=\"").Append(id).Append("\">\n      <mesh>\n");
			Source(g, id + "-position", pos, verts.Count, "XYZ");
			Source(g, id + "-normal", nml, verts.Count, "XYZ");
			Source(g, id + "-color", col, verts.Count, "RGBA");
			g.Append("        <vertices id=\"").Append(id).Append("-vertices\">\n");
			g.Append("          <input semantic=\"POSITION\" source=\"#").Append(id).Append("-position\"/>\n        </vertices>\n");
			// Every three indices form one triangle.
			g.Append("        <triangles count=\"").Append(model.indexNum / 3).Append("\">\n");
			g.Append("          <input semantic=\"VERTEX\" source=\"#").Append(id).Append("-vertices\" offset=\"0\"/>\n");
			// All three inputs share offset 0, so one index per corner selects position, normal
			// and colour together.
			g.Append("          <input semantic=\"NORMAL\" source=\"#").Append(id).Append("-normal\" offset=\"0\"/>\n");
			g.Append("          <input semantic=\"COLOR\" source=\"#").Append(id).Append("-color\" offset=\"0\"/>\n");
			g.Append("          <p>").Append(tris.ToString().TrimEnd()).Append("</p>\n        </triangles>\n      </mesh>\n    </geometry>\n");

			//XNAの行ベクトル行列をColladaの列ベクトル行列(行優先)で書く
			nodes.Append("      <node id=\"").Append(id).Append("\" name=\"").Append(id).Append("\" type=\"NODE\">\n        <matrix sid=\"transform\">");
			// The matrix is written transposed, so the translation M41..M43 ends up in the fourth
			// column of each written row.
			nodes.Append(F(world.M11)).Append(' ').Append(F(world.M21)).Append(' ').Append(F(world.M31)).Append(' ').Append(F(world.M41)).Append(' ');
			nodes.Append(F(world.M12)).Append(' ').Append(F(world.M22)).Append(' ').Append(F(world.M32)).Append(' ').Append(F(world.M42)).Append(' ');
			nodes.Append(F(world.M13)).Append(' ').Append(F(world.M23)).Append(' ').Append(F(world.M33)).Append(' ').Append(F(world.M43)).Append(' ');
			nodes.Append(F(world.M14)).Append(' ').Append(F(world.M24)).Append(' ').Append(F(world.M34)).Append(' ').Append(F(world.M44));
			nodes.Append("</matrix>\n        <instance_geometry url=\"#").Append(id).Append("-mesh\"/>\n      </node>\n");
		}

		//外部ストレージのVelroRaフォルダにname.daeを書き出す（要ストレージ権限）。書いたファイルのパスを返す
		public string Export(string name)
		{
			// Returns null when the folder is missing and cannot be created; write errors from
			// File.WriteAllText propagate to the caller.
			var dir = new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory, "VelroRa");
			if (!dir.Exists() && !dir.Mkdirs())
				return null;
			string path = new Java.IO.File(dir, name + ".dae").AbsolutePath;
			string now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
			var sb = new StringBuilder();
			sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
			sb.Append("<COLLADA xmlns=\"http://www.collada.org/2005/11/COLLADASchema\" version=\"1.4.1\">\n");
			sb.Append("  <asset>\n    <contributor>\n      <authoring_tool>VelroRa</authoring_tool>\n    </contributor>\n");
			sb.Append("    <created>").Append(now).Append("</created>\n    <modified>").Append(now).Append("</modified>\n");
			sb.Append("    <unit name=\"meter\" meter=\"1\"/>\n    <up_axis>Z_UP</up_axis>\n  </asset>\n");
			sb.Append("  <library_geometries>\n").Append(geometries).Append("  </library_geometries>\n");
			// The name is XML-escaped for the scene attribute only; the file name uses it
			// unchanged.
			sb.Append("  <library_visual_scenes>\n    <visual_scene id=\"Scene\" name=\"").Append(System.Security.SecurityElement.Escape(name)).Append("\">\n");
			sb.Append(nodes).Append("    </visual_scene>\n  </library_visual_scenes>\n");
			sb.Append("  <scene>\n    <instance_visual_scene url=\"#Scene\"/>\n  </scene>\n</COLLADA>\n");
			File.WriteAllText(path, sb.ToString());
			return path;
		}

		void Source(StringBuilder g, string id, StringBuilder data, int count, string names)
		{
			g.Append("        <source id=\"").Append(id).Append("\">\n");
			// The array count is vertices times components; for example, 10 vertices with "RGBA"
			// give 40 floats, with stride 4 and one param per letter.
			g.Append("          <float_array id=\"").Append(id).Append("-array\" count=\"").Append(count * names.Length).Append("\">");
			g.Append(data.ToString().TrimEnd()).Append("</float_array>\n");
			g.Append("          <technique_common>\n            <accessor source=\"#").Append(id).Append("-array\" count=\"").Append(count);
			g.Append("\" stride=\"").Append(names.Length).Append("\">\n");
			foreach (char c in names)
				g.Append("              <param name=\"").Append(c).Append("\" type=\"float\"/>\n");
			g.Append("            </accessor>\n          </technique_common>\n        </source>\n");
		}

		//テクスチャ座標(VoxelUtil.defaultTexturePalette)からパレット色へ
		static Color PaletteColor(Vector2 uv)
		{
			// Both coordinates get the same offset and are scaled by 128, then packed as column
			// plus row shifted left by 7, plus 1. A column of 3 and a row of 2 give 3 + 256 + 1 =
			// 260. Indices outside the palette fall back to white.
			int i = (int)Math.Round((uv.X - 0.00390625f) * 128) + ((int)Math.Round((uv.Y - 0.00390625f) * 128) << 7) + 1;
			if (i < 1 || i >= VoxelUtil.defaultPalette.Length)
				return Color.White;
			return VoxelUtil.defaultPalette[i];
		}

		static string F(float f)
		{
			// The round-trip format with the invariant culture always writes '.' as the decimal
			// point and keeps values exact when read back.
			return f.ToString("R", CultureInfo.InvariantCulture);
		}
	}
}
