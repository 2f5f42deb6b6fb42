// Stand-in for the game's API (Vintagestory.API.MathTools), written from the mods' calls.
using System;
using System.Collections.Generic;

namespace Vintagestory.API.MathTools
{
    public partial class BlockPos
    {
        public int X, Y, Z;
        public BlockPos(int x, int y, int z) { X = x; Y = y; Z = z; }
        public BlockPos Copy() => new BlockPos(X, Y, Z);
        public BlockPos AddCopy(int dx, int dy, int dz) => new BlockPos(X + dx, Y + dy, Z + dz);
        public BlockPos Add(int dx, int dy, int dz) { X += dx; Y += dy; Z += dz; return this; }
        public BlockPos UpCopy(int n = 1) => AddCopy(0, n, 0);
        public Vec3d ToVec3d() => new Vec3d(X, Y, Z);
        public Vec3f ToVec3f() => new Vec3f(X, Y, Z);
        public override bool Equals(object o) => o is BlockPos p && p.X == X && p.Y == Y && p.Z == Z;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => X + ", " + Y + ", " + Z;
    }

    public partial class Vec3i
    {
        public int X, Y, Z;
        public Vec3i(int x, int y, int z) { X = x; Y = y; Z = z; }
        public override bool Equals(object o) => o is Vec3i p && p.X == X && p.Y == Y && p.Z == Z;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
    }

    public partial class Vec3d
    {
        public double X, Y, Z;
        public Vec3d() { }
        public Vec3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vec3d Set(double x, double y, double z) { X = x; Y = y; Z = z; return this; }
        public Vec3d Add(double dx, double dy, double dz) { X += dx; Y += dy; Z += dz; return this; }
        public Vec3d AddCopy(double dx, double dy, double dz) => new Vec3d(X + dx, Y + dy, Z + dz);
        public double Length() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public Vec3d Normalize() { double l = Length(); if (l > 0) { X /= l; Y /= l; Z /= l; } return this; }
        public double DistanceTo(Vec3d o) => Math.Sqrt((X - o.X) * (X - o.X) + (Y - o.Y) * (Y - o.Y) + (Z - o.Z) * (Z - o.Z));
        public Vec3f ToVec3f() => new Vec3f((float)X, (float)Y, (float)Z);
        public BlockPos AsBlockPos => new BlockPos((int)Math.Floor(X), (int)Math.Floor(Y), (int)Math.Floor(Z));
        public Vec3d Clone() => new Vec3d(X, Y, Z);
        public static Vec3d operator -(Vec3d a, Vec3d b) => new Vec3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vec3d operator *(Vec3d a, double f) => new Vec3d(a.X * f, a.Y * f, a.Z * f);
    }

    public partial class Vec3f
    {
        public float X, Y, Z;
        public Vec3f() { }
        public Vec3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public Vec3f Add(float dx, float dy, float dz) { X += dx; Y += dy; Z += dz; return this; }
        public float Length() => (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        public Vec3f Normalize() { float l = Length(); if (l > 0) { X /= l; Y /= l; Z /= l; } return this; }
        public float DistanceTo(Vec3f o) => (float)Math.Sqrt((X - o.X) * (X - o.X) + (Y - o.Y) * (Y - o.Y) + (Z - o.Z) * (Z - o.Z));
        public static Vec3f operator -(Vec3f a, Vec3f b) => new Vec3f(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public partial class BlockFacing
    {
        public static readonly BlockFacing NORTH = new BlockFacing("north", 0, 0, 0, -1);
        public static readonly BlockFacing EAST = new BlockFacing("east", 1, 1, 0, 0);
        public static readonly BlockFacing SOUTH = new BlockFacing("south", 2, 0, 0, 1);
        public static readonly BlockFacing WEST = new BlockFacing("west", 3, -1, 0, 0);
        public static readonly BlockFacing UP = new BlockFacing("up", 4, 0, 1, 0);
        public static readonly BlockFacing DOWN = new BlockFacing("down", 5, 0, -1, 0);
        public static readonly BlockFacing[] ALLFACES = { NORTH, EAST, SOUTH, WEST, UP, DOWN };
        public static readonly BlockFacing[] HORIZONTALS = { NORTH, EAST, SOUTH, WEST };

        public string Code { get; }
        public int Index { get; }
        public Vec3i Normali { get; }
        public BlockFacing Opposite => ALLFACES[Index < 4 ? (Index + 2) % 4 : 9 - Index];

        BlockFacing(string code, int index, int x, int y, int z) { Code = code; Index = index; Normali = new Vec3i(x, y, z); }

        public static BlockFacing FromCode(string code) => Array.Find(ALLFACES, f => f.Code == code?.ToLowerInvariant());
        public override string ToString() => Code;
    }

    public static class ColorUtil
    {
        public static int ColorFromRgba(int r, int g, int b, int a) => r | (g << 8) | (b << 16) | (a << 24);
    }
}
