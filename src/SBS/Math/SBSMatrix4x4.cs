/*
 * Builds an affine transform from position, rotation and scale, and reads position and rotation
 * back out of it. TRS fills the stored rows from the unit-quaternion rotation formula, each column
 * scaled by its own axis. position reads the last column. rotation normalizes the three axis
 * columns and converts that 3x3 matrix back to a quaternion.
 */
using UnityEngine;

namespace SBS.Math {
	/// <summary>
	/// A 4x4 affine transform matrix (mRowColumn); the bottom row is always 0 0 0 1.
	/// </summary>
	public struct SBSMatrix4x4 {
		/// <summary>
		/// Only the top three rows are stored; the fourth row is implied.
		/// </summary>
		private float m00, m01, m02, m03;
		private float m10, m11, m12, m13;
		private float m20, m21, m22, m23;

		public static SBSMatrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale) {
			float x = rotation.x, y = rotation.y, z = rotation.z, w = rotation.w;
			SBSMatrix4x4 r = new SBSMatrix4x4();
			// Column j is the rotated j axis times scale component j; e.g. identity rotation with
			// scale (2,1,1) gives m00 = 2 and m11 = m22 = 1.
			r.m00 = (1f - 2f * (y * y + z * z)) * scale.x;
			r.m10 = (2f * (x * y + w * z)) * scale.x;
			r.m20 = (2f * (x * z - w * y)) * scale.x;
			r.m01 = (2f * (x * y - w * z)) * scale.y;
			r.m11 = (1f - 2f * (x * x + z * z)) * scale.y;
			r.m21 = (2f * (y * z + w * x)) * scale.y;
			r.m02 = (2f * (x * z + w * y)) * scale.z;
			r.m12 = (2f * (y * z - w * x)) * scale.z;
			r.m22 = (1f - 2f * (x * x + y * y)) * scale.z;
			r.m03 = position.x;
			r.m13 = position.y;
			r.m23 = position.z;
			return r;
		}

		public Vector3 position {
			get { return new Vector3(m03, m13, m23); }
		}

		/// <summary>
		/// The rotation part, with each axis column's scale divided out.
		/// </summary>
		public Quaternion rotation {
			get {
				float sx = Mathf.Sqrt(m00 * m00 + m10 * m10 + m20 * m20);
				float sy = Mathf.Sqrt(m01 * m01 + m11 * m11 + m21 * m21);
				float sz = Mathf.Sqrt(m02 * m02 + m12 * m12 + m22 * m22);
				// A zero-length column has no direction left to recover, so identity is returned
				// instead of dividing by zero.
				if (sx == 0f || sy == 0f || sz == 0f) {
					return Quaternion.identity;
				}
				float a00 = m00 / sx, a10 = m10 / sx, a20 = m20 / sx;
				float a01 = m01 / sy, a11 = m11 / sy, a21 = m21 / sy;
				float a02 = m02 / sz, a12 = m12 / sz, a22 = m22 / sz;
				float trace = a00 + a11 + a22;
				float s;
				// Taking the branch of the largest of trace and diagonal keeps s away from zero;
				// e.g. a half turn about y has trace -1 and a11 = 1 largest, so s = 4 and the
				// result is (0, 1, 0, 0).
				if (trace > 0f) {
					s = Mathf.Sqrt(trace + 1f) * 2f;
					return new Quaternion((a21 - a12) / s, (a02 - a20) / s, (a10 - a01) / s, 0.25f * s);
				}
				if (a00 > a11 && a00 > a22) {
					s = Mathf.Sqrt(1f + a00 - a11 - a22) * 2f;
					return new Quaternion(0.25f * s, (a01 + a10) / s, (a02 + a20) / s, (a21 - a12) / s);
				}
				if (a11 > a22) {
					s = Mathf.Sqrt(1f + a11 - a00 - a22) * 2f;
					return new Quaternion((a01 + a10) / s, 0.25f * s, (a12 + a21) / s, (a02 - a20) / s);
				}
				s = Mathf.Sqrt(1f + a22 - a00 - a11) * 2f;
				return new Quaternion((a02 + a20) / s, (a12 + a21) / s, 0.25f * s, (a10 - a01) / s);
			}
		}
	}
}
