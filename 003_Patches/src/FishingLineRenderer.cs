/*
 * Draws a textured line from each fishing player to their hook on the client. The hookMapIds
 * dictionary maps a player entity id to a hook entity id; OnRenderFrame calls UpdateWiresMesh,
 * which frees last frame's GPU meshes, builds one wire per visible pair with
 * WireMesh.MakeWireMesh, groups wires by the 32-block cell of the player and uploads one mesh per
 * cell. The opaque pass then draws each cell's mesh shifted relative to the camera.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;

public class FishingLineRenderer : IRenderer, IDisposable
{
    #region Fields

    ICoreClientAPI capi;
    /// <summary>
    /// One uploaded mesh per 32-block cell, keyed by cell coordinates and rebuilt from scratch on
    /// every UpdateWiresMesh call.
    /// </summary>
    Dictionary<Vec3i, MeshRef> MeshRefPerChunk;

    #endregion

    #region Properties 

    public double RenderOrder { get { return 0.5; } }


        // Render range of this renderer
    public int RenderRange { get { return 100; } }

    #endregion

    private Dictionary<long, long> hookMapIds;
    private int chunkSize = 32;

    public Matrixf ModelMat = new Matrixf();

    public FishingLineRenderer(ICoreClientAPI capi, Dictionary<long, long> hookMapIds)
    {
        this.capi = capi;
        this.hookMapIds = hookMapIds;
    }

    public void UpdateWiresMesh()
    {
        if (hookMapIds == null || capi?.World?.BlockAccessor == null) return;

        Dictionary<Vec3i, MeshData> MeshDataPerChunk = new Dictionary<Vec3i, MeshData>();

        // Old meshes are released before the dictionary is replaced, otherwise every rebuild would
        // leave the previous GPU buffers allocated.
        if (MeshRefPerChunk != null)
        {
            foreach (var val in MeshRefPerChunk.Values)
            {
                if (val == null) continue;
                val.Dispose();
            }
        }

        MeshRefPerChunk = new Dictionary<Vec3i, MeshRef>();



        foreach (KeyValuePair<long, long> val in hookMapIds)
        {
            // If hook/player has dissapeared
            EntityPlayer player = capi.World.GetEntityById(val.Key) as EntityPlayer;
            Entity hook = capi.World.GetEntityById(val.Value);

            // A pair draws nothing if either entity is not loaded on this client or the player is
            // more than RenderRange blocks from the local player.
            if (player == null || hook == null || player.Pos.XYZ.DistanceTo(capi.World.Player.Entity.Pos.XYZ) > RenderRange) continue;

            if (player.Player.InventoryManager.ActiveHotbarSlot.Itemstack == null || player.Player.InventoryManager.ActiveHotbarSlot.Itemstack.Collectible.FirstCodePart(0) != "fishingpole") 
            {
                continue;
            }


            // Cell coordinates come from the integer player position divided by 32; for example, X
            // 70 gives cell 2 with origin 64, so the line's ends are stored as offsets from that
            // origin (70 becomes 6).
            EntityPos pos = player.Pos;

            
            // chunk each entity
            Vec3i chunkOrigin = new Vec3i((int)pos.X / chunkSize, (int)pos.Y / chunkSize, (int)pos.Z / chunkSize);

            Vec3f Start;

            // In first person the local player's line starts at the camera, offset by 0.2-scaled
            // sine and cosine of the camera yaw and 2.3 up; otherwise it starts at the body,
            // offset by 2 and 0.4 along BodyYaw.
            if (capi.World.Player.Entity == player && capi.World.Player.CameraMode == EnumCameraMode.FirstPerson)
            {
                Start = player.CameraPos.AddCopy(
                    -chunkOrigin.X * chunkSize + Math.Cos(capi.World.Player.CameraYaw) * .2d + Math.Sin(capi.World.Player.CameraYaw) * .2d,
                    -chunkOrigin.Y * chunkSize + 2.3d,
                    -chunkOrigin.Z * chunkSize + Math.Sin(capi.World.Player.CameraYaw) * -.2d + Math.Cos(capi.World.Player.CameraYaw) * .2d
                    ).ToVec3f();
            } else
            {
                Start = player.Pos.XYZ.Add(
                    -chunkOrigin.X * chunkSize + Math.Cos(player.BodyYaw) * 2d + Math.Sin(player.BodyYaw) * .4f,
                    -chunkOrigin.Y * chunkSize + 2.3d,
                    -chunkOrigin.Z * chunkSize - Math.Sin(player.BodyYaw) * 2d + Math.Cos(player.BodyYaw) * .4f
                    ).ToVec3f();
            }


            

            // End is first chunk
            Vec3f FishPos = hook.Pos.XYZ.Add(-chunkOrigin.X * chunkSize, -chunkOrigin.Y * chunkSize, -chunkOrigin.Z * chunkSize).ToVec3f();

            // merge into the chunk's mesh if one already exists
            if (MeshDataPerChunk.ContainsKey(chunkOrigin))
            {
                // Wires of several players in one cell are appended into a single MeshData. The
                // hook end is also made relative to the player's cell, so a wire belongs to one
                // mesh even if the hook lies in another cell.
                MeshData dat = WireMesh.MakeWireMesh(Start, FishPos);
                MeshDataPerChunk[chunkOrigin].AddMeshData(dat);
            }
            else
            {
                MeshDataPerChunk[chunkOrigin] = WireMesh.MakeWireMesh(Start, FishPos);
            }
        }

        // upload the meshes
        foreach (var pair in MeshDataPerChunk)
        {
            pair.Value.SetMode(EnumDrawMode.Triangles);

            MeshRefPerChunk[pair.Key] = capi.Render.UploadMesh(pair.Value);
        }
        MeshDataPerChunk.Clear();
    }

    #region IDisposable

    public void Dispose()
    {
        capi.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
        if (MeshRefPerChunk == null) return;
        foreach (var val in MeshRefPerChunk.Values)
        {
            if (val == null) continue;
            val.Dispose();
        }
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        // The rebuild runs before the stage check, so it happens on every call of this method
        // whatever the stage.
        UpdateWiresMesh();
        if (MeshRefPerChunk == null) return;

        if (stage != EnumRenderStage.Opaque)
        {
            return;
        }

        IRenderAPI rpi = capi.Render;
        IClientWorldAccessor worldAccess = capi.World;

        Vec3d camPos = worldAccess.Player.Entity.CameraPos;

        rpi.GLEnableDepthTest();
        rpi.GlEnableCullFace();

        IStandardShaderProgram prog = rpi.PreparedStandardShader(0, 0, 0);
        prog.Use();

        AssetLocation silverTexture = new AssetLocation("block/metal/plate/silver.png");
        int silverTextureId = capi.Render.GetOrLoadTexture(silverTexture);
        rpi.BindTexture2d(silverTextureId);

        prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;
        // The view matrix puts the camera at the origin, which is why each cell's model matrix is
        // translated by cell origin minus camera position.
        prog.ViewMatrix = rpi.CameraMatrixOriginf;
        prog.ModelMatrix = ModelMat.Values;

        foreach (KeyValuePair<Vec3i, MeshRef> val in MeshRefPerChunk)
        {
            //For each Chunk.
            Vec3d chunkPos = new Vec3d(val.Key.X * chunkSize, val.Key.Y * chunkSize, val.Key.Z * chunkSize);

            // For example, cell (2,3,1) has origin (64,96,32); with the camera at (70,100,40) the
            // mesh is shifted by (-6,-4,-8).
            prog.ModelMatrix = ModelMat.Identity().Translate(chunkPos.X - camPos.X, chunkPos.Y - camPos.Y, chunkPos.Z - camPos.Z).Values;

            rpi.RenderMesh(val.Value);
        }
        prog.Stop();
    }

    #endregion
}
