/*
 * Builds a sagging wire between two points as a thin square tube. The straight line from pos1 to
 * pos2 is cut into evenly spaced stations, and each station is lowered by a catenary curve. Four
 * separate strips (top, bottom and two sides) each get two vertices per station, a packed normal
 * per vertex in Flags, and their own quad indices. The four strips are then appended into one
 * triangle mesh whose colours are set to opaque white.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;


/// <summary>
/// Class used to build wire meshes
/// </summary>
class WireMesh
{
  /// <summary>
  /// Returns zero at x = 0 and x = d and negative values between, so the curve hangs below the
  /// chord; with d = 1 and a = 0.4 as used below, the midpoint x = 0.5 gives 0.4 * (1 - cosh(1.25))
  /// ≈ -0.355.
  /// </summary>
  private static float Catenary(float x, float d = 1, float a = 2) { return (a * ((float)Math.Cosh((x - (d / 2)) / a) - (float)Math.Cosh((d / 2) / a))); }

  /// <summary>
  /// Make a wire mesh from pos1 to pos2
  /// </summary>
  /// <param name="pos1">Vec3f</param>
  /// <param name="pos2">Vec3f</param>
  /// <returns>MeshData</returns>
  public static MeshData MakeWireMesh(Vec3f pos1, Vec3f pos2)
  {
    var thickness = 0.015f;
    var totwire = pos2 - pos1;
    var p1p2len = pos2.DistanceTo(pos1);
    // Two segments per unit of length, never fewer than 15: a length of 3 gives 6, which is raised
    // to 15, while a length of 10 gives 20.
    var segmentNumber = (int)Math.Floor(p1p2len * 2);
    segmentNumber = (segmentNumber > 15) ? segmentNumber : 15;

    var motherMeshData = new MeshData(4, 6, false, true, true, true);
    motherMeshData.SetMode(EnumDrawMode.Triangles);


    MeshData originalMeshData1 = new MeshData(4, 6, false, true, true, true);
    originalMeshData1.SetMode(EnumDrawMode.Triangles);
    
    MeshData originalMeshData2 = new MeshData(4, 6, false, true, true, true);
    originalMeshData2.SetMode(EnumDrawMode.Triangles);

    MeshData originalMeshData3 = new MeshData(4, 6, false, true, true, true);
    originalMeshData3.SetMode(EnumDrawMode.Triangles);

    MeshData originalMeshData4 = new MeshData(4, 6, false, true, true, true);
    originalMeshData4.SetMode(EnumDrawMode.Triangles);


    // Horizontal unit vector perpendicular to the wire in the XZ plane, used to widen the strips
    // sideways; a purely vertical wire has no such direction, so the X axis is used instead.
    Vec3f dir = new Vec3f(-totwire.Z, 0, totwire.X).Normalize();
    if (totwire.Z == 0 && totwire.X == 0)
    {
      dir = new Vec3f(1, 0, 0);
    }

    // Flags are cleared before the loop writes a packed normal into each vertex's slot.
    originalMeshData1.Flags.Fill(0);
    originalMeshData2.Flags.Fill(0);
    originalMeshData3.Flags.Fill(0);
    originalMeshData4.Flags.Fill(0);

    for (var i = 0; i <= segmentNumber; i++)
    {
      var distx = (totwire.X / segmentNumber) * i;
      var disty = (totwire.Y / segmentNumber) * i;
      var distz = (totwire.Z / segmentNumber) * i;
      // Each station lies on the straight chord, so this distance divided by p1p2len runs from 0
      // to 1; the sag is therefore zero at both ends and about 0.355 at the middle, whatever the
      // wire length.
      var distanceFormOrigine = (float)Math.Sqrt(distx * distx + disty * disty + distz * distz);
      var distcat = Catenary(distanceFormOrigine / p1p2len, 1, 0.4f);
      var positionActuelle = new Vec3f(distx, disty + distcat, distz);

      // U grows along the wire at a scale tied to thickness: at the last station u equals p1p2len
      // / (2 * 0.015), for example 100 for a wire of length 3.
      var uFactor = p1p2len / 2 / thickness / segmentNumber;
      var color = 1;


      // Each strip takes two vertices per station, so station i owns vertices 2i and 2i+1,
      // matching the Flags slots set below; strip 1 is the top face, offset by ±dir·thickness at y
      // + thickness.
      originalMeshData1.AddVertex(
        (pos1.X + positionActuelle.X) - (dir.X * thickness),
        pos1.Y + positionActuelle.Y + thickness,
        (pos1.Z + positionActuelle.Z) - (dir.Z * thickness),
        i * uFactor, 0, color
      );
      originalMeshData1.AddVertex(
        (pos1.X + positionActuelle.X) + (dir.X * thickness),
        pos1.Y + positionActuelle.Y + thickness,
        (pos1.Z + positionActuelle.Z) + (dir.Z * thickness),
        i * uFactor, 1, color
      );

      // Strip 2 is the bottom face at y - thickness, shifted by (-dir.Z, dir.X)·thickness and then
      // by ±dir·thickness.
      originalMeshData2.AddVertex(
        (pos1.X + positionActuelle.X) - (dir.Z * thickness) - (dir.X * thickness),
        pos1.Y + positionActuelle.Y - thickness,
        (pos1.Z + positionActuelle.Z) + (dir.X * thickness) - (dir.Z * thickness),
        i * uFactor, 0, color
      );
      originalMeshData2.AddVertex(
        (pos1.X + positionActuelle.X) - (dir.Z * thickness) + (dir.X * thickness),
        pos1.Y + positionActuelle.Y - thickness,
        (pos1.Z + positionActuelle.Z) + (dir.X * thickness) + (dir.Z * thickness),
        i * uFactor, 1, color
      );

      // Strips 3 and 4 each join a top corner to the matching bottom corner, forming the side on
      // -dir and the side on +dir.
      originalMeshData3.AddVertex(
        (pos1.X + positionActuelle.X) - (dir.X * thickness),
        pos1.Y + positionActuelle.Y + thickness,
        (pos1.Z + positionActuelle.Z) - (dir.Z * thickness),
        i * uFactor, 1, color
      );
      originalMeshData3.AddVertex(
        (pos1.X + positionActuelle.X) - (dir.Z * thickness) - (dir.X * thickness),
        pos1.Y + positionActuelle.Y - thickness,
        (pos1.Z + positionActuelle.Z) + (dir.X * thickness) - (dir.Z * thickness),
        i * uFactor, 0, color
      );

      originalMeshData4.AddVertex(
        (pos1.X + positionActuelle.X) + (dir.X * thickness),
        pos1.Y + positionActuelle.Y + thickness,
        (pos1.Z + positionActuelle.Z) + (dir.Z * thickness),
        i * uFactor, 1, color
      );
      originalMeshData4.AddVertex(
        (pos1.X + positionActuelle.X) - (dir.Z * thickness) + (dir.X * thickness),
        pos1.Y + positionActuelle.Y - thickness,
        (pos1.Z + positionActuelle.Z) + (dir.X * thickness) + (dir.Z * thickness),
        i * uFactor, 0, color
      );

      //flags
      originalMeshData1.Flags[2 * i] = VertexFlags.PackNormal(new Vec3f(0, 1, 0));
      originalMeshData1.Flags[2 * i + 1] = VertexFlags.PackNormal(new Vec3f(0, 1, 0));

      originalMeshData2.Flags[2 * i] = VertexFlags.PackNormal(new Vec3f(0, -1, 0));
      originalMeshData2.Flags[2 * i + 1] = VertexFlags.PackNormal(new Vec3f(0, -1, 0));

      // Side normals point along -dir and +dir, matching the side each strip forms, while strips 1
      // and 2 point straight up and down.
      originalMeshData3.Flags[2 * i] = VertexFlags.PackNormal(-dir.X, -dir.Y, -dir.Z);
      originalMeshData3.Flags[2 * i + 1] = VertexFlags.PackNormal(-dir.X, -dir.Y, -dir.Z);

      originalMeshData4.Flags[2 * i] = VertexFlags.PackNormal(dir);
      originalMeshData4.Flags[2 * i + 1] = VertexFlags.PackNormal(dir);
    }

    // Each segment becomes a quad of vertices ii, ii+1 at station i and ii+2, ii+3 at station i+1,
    // split into two triangles; the winding differs between strips 1/4 and strips 2/3.
    for (var i = 0; i < segmentNumber; i++)
    {
      var ii = 2 * i;
      originalMeshData1.AddIndex(ii);
      originalMeshData1.AddIndex(ii + 3);
      originalMeshData1.AddIndex(ii + 2);
      originalMeshData1.AddIndex(ii);
      originalMeshData1.AddIndex(ii + 1);
      originalMeshData1.AddIndex(ii + 3);

      originalMeshData2.AddIndex(ii);
      originalMeshData2.AddIndex(ii + 3);
      originalMeshData2.AddIndex(ii + 1);
      originalMeshData2.AddIndex(ii);
      originalMeshData2.AddIndex(ii + 2);
      originalMeshData2.AddIndex(ii + 3);

      originalMeshData3.AddIndex(ii);
      originalMeshData3.AddIndex(ii + 3);
      originalMeshData3.AddIndex(ii + 1);
      originalMeshData3.AddIndex(ii);
      originalMeshData3.AddIndex(ii + 2);
      originalMeshData3.AddIndex(ii + 3);


      originalMeshData4.AddIndex(ii);
      originalMeshData4.AddIndex(ii + 3);
      originalMeshData4.AddIndex(ii + 2);
      originalMeshData4.AddIndex(ii);
      originalMeshData4.AddIndex(ii + 1);
      originalMeshData4.AddIndex(ii + 3);
    }

    // Indices above are local to each strip; each strip is appended to the mother mesh in turn.
    motherMeshData.AddMeshData(originalMeshData1);
    motherMeshData.AddMeshData(originalMeshData2);
    motherMeshData.AddMeshData(originalMeshData3);
    motherMeshData.AddMeshData(originalMeshData4);

    // Overwrites every colour byte after merging, so all vertices end up opaque white.
    motherMeshData.Rgba.Fill<byte>(0xFF);
    return motherMeshData;
  }

}
