/*
 * Holds an editable cube of voxel bytes, blocknum cells per side, stored flat with x fastest, then
 * y, then z, and seeded with one center cell. Values above 127 are palette references. refresh
 * resolves them against a palette the caller supplies and returns a new array, leaving the stored
 * data untouched. The rotation setter keeps the world matrix equal to rotation times translation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa {
	public class ObjEditableVoxel : VoxelObjectBase{
		private byte[] blockData;
		private Matrix modelTranslation;
		private Matrix modelRotation;

		public override Matrix world {
			get {
				return worldPosRot;
			}
		}

		public Matrix rotation{
			get{
				return modelRotation;
			}set{
				modelRotation = value;
				worldPosRot = modelRotation * modelTranslation;
			}
		}

		private Matrix worldPosRot;

		private Vector3 hitTestOffset;

		private int maxX = 1;
		private int maxY = 1;
		private int maxZ = 1;

		public ObjEditableVoxel(int blocknum) {
			worldPosRot = Matrix.Identity;

			maxX = blocknum;
			maxY = blocknum;
			maxZ = blocknum;
			blockData = new byte[maxX * maxY * maxZ];

			for (int z = 0; z < maxZ; z++) {
				for (int y = 0; y < maxY; y++) {
					for (int x = 0; x < maxX; x++) {
						int index = (z * maxY + y) * maxX + x;
						blockData[index] = 0;
					}
				}
			}

			// Marks the center cell with 128, which is palette entry 0. For blocknum 5 the index
			// is 2 + 2*5 + 2*25 = 62, which matches (z*maxY+y)*maxX+x.
			blockData[maxX / 2 + maxY / 2 * maxX + maxZ / 2 * maxX * maxY] = 128;

			hitTestOffset.X = -maxX / 2;
			hitTestOffset.Y = -maxY / 2;
			hitTestOffset.Z = -maxZ / 2;

			modelTranslation = Matrix.Identity;
			modelRotation = Matrix.Identity;
			worldPosRot = modelRotation * modelTranslation;
		}

		public byte[] originalData{
			get{
				return blockData;
			}
		}

		//パレットが変更されたときには再度取り出して下さい
		public byte[] refresh(byte[] userPal){
			byte[] tempBlockData = new byte[blockData.Length];
			for (int i = 0; i < tempBlockData.Length; i++) {
				// Masking with 127 turns 128..255 into palette slots 0..127, so 200 reads
				// userPal[72].
				if ( blockData[i] > 127 ) {
					//ユーザーの色の場合は、もらったパレットの色に置き換え
					tempBlockData [i] = userPal [blockData [i] & 127];
				} else {
					tempBlockData [i] = blockData [i];
				}
			}
			return tempBlockData;
		}

		public override void Update(float dt){

		}

		public override void Draw(){

		}

		public override bool Alive() {
			return true;
		}

		public void DrawDirect(Matrix world, EffectTechnique effect) {


		}


	}
}
