/*
 * Packs per-direction passability of one tile into an int. Bits 0–3 hold exit flags and bits 4–7
 * hold enter flags, each indexed by Rotation4.DirIndex. A direction is passable only when both its
 * enter and exit bits are set. Values combine with &, so a direction stays open only if it is open
 * in both operands.
 */
using System;
using UnityEngine;
using Utility.Math;

namespace TerrainSystem
{
    [Serializable]
    public struct TilePassability : IEquatable<TilePassability>
    {
        public int byteCode;

        TilePassability(int byteCode)
        {
            this.byteCode = byteCode;
        }

        public static TilePassability Blocked => new TilePassability(0);
        /// <summary>
        /// -1 sets every bit of the int, including those above bit 7, whereas SetCanPass(true) sets
        /// only the low eight bits.
        /// </summary>
        public static TilePassability FreePass => new TilePassability(-1);

        public static TilePassability operator &(TilePassability a, TilePassability b)
        {
            return new TilePassability(a.byteCode & b.byteCode);
        }

        #region  字节码操作
        public void SetCanPass(bool canPass)
        {
            byteCode = canPass ? 0b1111_1111 : 0;
        }
        public void SetCanPass(Rotation4 dir, bool canPass)
        {
            SetCanEnter(dir, canPass);
            SetCanExit(dir, canPass);
        }
        public void SetCanEnter(Rotation4 dir, bool canPass)
        {
            // n w s e n w s e
            int bits = dir.DirIndex + 4;
            byteCode = BitOperation.SetBit(byteCode, bits, canPass);
        }
        public void SetCanExit(Rotation4 dir, bool canPass)
        {
            // n w s e n w s e
            int bits = dir.DirIndex;
            byteCode = BitOperation.SetBit(byteCode, bits, canPass);
        }

        public bool CanPass(Rotation4 dir)
        {
            return CanEnter(dir) && CanExit(dir);
        }
        public bool CanEnter(Rotation4 dir)
        {
            // n w s e n w s e
            int bits = dir.DirIndex + 4;
            return BitOperation.CheckBit(byteCode, bits);
        }
        public bool CanEnter(Vector2Int from, Vector2Int to)
        {
            return CanEnter(Rotation4.FromTo_Pos(from, to));
        }
        public bool CanEnter()
        {
            // True if any enter bit is set; for example, 0b0001_0000 can be entered from one
            // direction only.
            return (byteCode & 0b1111_0000) > 0;
        }
        public bool CanExit(Rotation4 dir)
        {
            //n w s e n w s e
            int bits = dir.DirIndex;
            return BitOperation.CheckBit(byteCode, bits);
        }
        public bool CanExit(Vector2Int from, Vector2Int to)
        {
            return CanExit(Rotation4.FromTo_Pos(from, to));
        }
        public bool CanExit()
        {
            return (byteCode & 0b1111) > 0;
        }
        public bool IsEnterIsotropic()
        {
            int bits = 0b1111_0000;
            int flags = byteCode & bits;
            // Isotropic means the four enter flags are either all clear or all set. For example,
            // 0b1111_0101 is enter-isotropic but not exit-isotropic.
            return flags == 0 || flags == bits;
        }
        public bool IsExitIsotropic()
        {
            int bits = 0b1111;
            int flags = byteCode & bits;
            return flags == 0 || flags == bits;
        }
        public bool IsIsotropic()
        {
            return IsEnterIsotropic() && IsExitIsotropic();
        }
        public TilePassability Rotate(Rotation4 rot)
        {
            var multi = rot.DirIndex;
            // Rotates the exit nibble (bits 0–3) and the enter nibble (bits 4–7) separately by
            // DirIndex steps, so flags never move between enter and exit.
            var byteCode = BitOperation.RotateLeft(BitOperation.RotateLeft(this.byteCode, 0, 4, multi), 4, 4, multi);
            return new TilePassability(byteCode);
        }
        #endregion

        bool IEquatable<TilePassability>.Equals(TilePassability other)
        {
            // Compares the whole int, so FreePass (-1) and a value set with SetCanPass(true) (255)
            // do not compare equal.
            return byteCode == other.byteCode;
        }
    }
}
