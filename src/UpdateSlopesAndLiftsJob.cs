/*
 * Builds the map overlays for one loaded area. It turns the area's compressed lift, slope, street
 * and settlement point lists into world-space positions, paints a four-layer terrain alphamap from
 * elevation and slope outlines, and draws Vectrosity lines, meshes and labels. StartLoad runs
 * everything in order: it first converts the raw data, which already needs the height-layer
 * raycasts, then allocates and paints the alphamap. FinishLoad then destroys the lines of the
 * previous load, applies the alphamap and builds the visible objects. Each lat/lon point is
 * projected into the heightmap rectangle and raycast down onto terrain colliders, and the results
 * are handed on through static fields on Lift, Slope and POIRo and through calls on createTerrain
 * and slopeAndLiftManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using UnityEngine;
using Vectrosity;
using Unity.IO.Compression;

/// <summary>
/// A plain class, not a MonoBehaviour, so every input below must be assigned by its creator before
/// StartLoad is called.
/// </summary>
public class UpdateSlopesAndLiftsJob {

    public ElevationDataRo elevationDataRo;

    public AreaRo area;
    /// <summary>
    /// Collects every line this job draws, so the next FinishLoad can destroy them before drawing
    /// new ones.
    /// </summary>
    public List<VectorLine> allLines;
    /// <summary>
    /// Holds the two point-type lines for lift start and end markers, kept apart from allLines but
    /// destroyed the same way.
    /// </summary>
    public List<VectorLine> allBlobs;

    public TerrainData terrainData;

    public Texture2D snowTexture;
    public Texture2D snowTextureNrm;
    public Texture2D forestTexture;
    public Texture2D forestTextureNrm;
    public Texture2D waterTexture;
    public Texture2D waterTextureNrm;
    public Texture2D cityTexture;


    /// <summary>
    /// Geographic bounds of the map, used by GetMapVectorFromLatLon and ToMapPointInt to turn
    /// lat/lon into fractions of the heightmap rectangle.
    /// </summary>
    public float topLat;
    public float bottomLat;
    public float rightLon;
    public float leftLon;

    private Color liftColorNormal = Color.black;
    /// <summary>
    /// Colour used for lifts when isNorthAmerican is set; every other map uses black.
    /// </summary>
    private Color liftColorNa = new Color(192f / 255f, 14f / 255f, 14f / 255f);

    public Texture lineTexture;
    public Texture2D liftLineEnd;
    public Texture dashTexture;

    /// <summary>
    /// Alphamap size, which sizes splatmapData and the snowStrength grid.
    /// </summary>
    public int terrainAlphaMapWidth;
    public int terrainAlphaMapHeight;

    /// <summary>
    /// Heightmap size, which scales projected map positions and bounds the snow anti-aliasing
    /// loops.
    /// </summary>
    public int terrainHeightMapWidth;
    public int terrainHeightMapHeight;

    public SlopeAndLiftManager slopeAndLiftManager;
    public float stretchFactor;     // Used to scale quantized map to real world units
    public float terrainHeight;     // Height of terrain object

    /// <summary>
    /// Heights in the 0..1 range, read by GetTerrainHeight and scaled back by terrainHeight.
    /// </summary>
    public float[,] terrainHeights;
    public CreateTerrain createTerrain;



    /// <summary>
    /// Converted representations built in StartLoad and drawn in FinishLoad. Items whose points
    /// fail to decode are dropped, so the lift and street arrays can be shorter than the source
    /// arrays.
    /// </summary>
    public Lift[] lifts;
    public Slope[] slopes;
    public Street[] streets;
    public SettlementArea[] settlementAreas;


    /// <summary>
    /// Set in StartLoad before any conversion runs. GetMapVectorFromLatLon raycasts only against
    /// this layer, so a zero mask makes every raycast miss.
    /// </summary>
    int heightLayerMask;
    public bool isNorthAmerican;

    /// <summary>
    /// Starts high and is lowered to the smallest ground y seen by any projection.
    /// </summary>
    float lowestGeoPoint = 10000;

    /// <summary>
    /// Fixed at four in StartLoad, which sizes the prototype arrays, weight arrays and the third
    /// dimension of splatmapData.
    /// </summary>
    int terrainAlphaMapLayers;


    /// <summary>
    /// Built by addTexturesToTerrain and only applied to terrainData in FinishLoad.
    /// </summary>
    SplatPrototype[] splats;
    float[,,] splatmapData;

    /// <summary>
    /// A null area ends the load at once, before FinishLoad runs, so no terrain change or finish
    /// callback happens.
    /// </summary>
    public void StartLoad() {
        if (area == null)
        {
            return;
        }

        // Must come before the conversions below, because they project every point through
        // raycasts that use this mask.
        heightLayerMask = LayerMask.GetMask("LayerWithHeight");

        // Each conversion decodes the gzip/base64 point lists and maps them onto the terrain;
        // items that fail to decode produce empty or missing entries rather than errors.
        lifts = getInternalLiftReps(area.lifts);
        slopes = getInternalSlopeReps(area.slopes);
        streets = getInternalStreetReps(area.streets);
        settlementAreas = getInternalSettlementAreaReps(area.settlementAreas);


        // The layer count must be set before the array allocation and texture setup, which are
        // both sized from it.
        terrainAlphaMapLayers = 4;
        // Create the alpha map
        splatmapData = new float[terrainAlphaMapWidth, terrainAlphaMapHeight, terrainAlphaMapLayers];

        // Builds the splat prototypes and fills splatmapData, including the slope snow pass,
        // before the terrain is touched.
        addTexturesToTerrain(elevationDataRo);
        FinishLoad();
    }

    /// <summary>
    /// Swaps the finished data into the scene. The old lines are destroyed before any new ones are
    /// added to the same lists, and the manager and createTerrain are told last, once every lift
    /// and slope has its line.
    /// </summary>
    private void FinishLoad() {

        // Lines from the previous load are destroyed here; those of this load are added to the
        // same lists by the drawing methods below.
        VectorLine.Destroy(allLines);
        allLines.Clear();
        VectorLine.Destroy(allBlobs);
        allBlobs.Clear();

        // Prototypes go in first so the terrain has the four layers that the third dimension of
        // splatmapData describes.
        terrainData.splatPrototypes = this.splats;
        terrainData.SetAlphamaps(0, 0, splatmapData);


        // Lines come before createTerrain builds the plates, and before Lift.all and Slope.all are
        // set inside this call.
        CreateLinesForSlopesAndLifts(isNorthAmerican);
        CreateStreets();
        CreateSettlementAreas();
        CreatePeaks();
        CreatePOIs();

        // The plates are built from the converted lifts and slopes, whose start, end and middle
        // points were computed during conversion.
        createTerrain.createLiftPlates(lifts);
        createTerrain.createPistePlates(slopes);

        // Loading is switched off before the manager receives the lifts and slopes and before the
        // finished callback.
        createTerrain.SetLoading(false);

        this.slopeAndLiftManager.setLiftsAndSlopes(this.lifts, this.slopes);
        createTerrain.loadingJobFinished();
    }


    /// <summary>
    /// Pairs each alphamap layer with a texture and normal map, then paints the weights. Layer
    /// order is 0 forest, 1 snow, 2 water, 3 city, and the weight rules in PaintBaseTextures and
    /// PaintSlopes index by this order.
    /// </summary>
    private void addTexturesToTerrain(ElevationDataRo heightData) {
        int i;

        SplatPrototype sp;

        // Choose the texture

        Texture2D[] detailTextures = new Texture2D[terrainAlphaMapLayers];
        detailTextures[0] = forestTexture;
        detailTextures[1] = snowTexture;
        detailTextures[2] = waterTexture;
        detailTextures[3] = cityTexture;

        // Slot 3 is never filled, so the city layer gets a null normal map.
        Texture2D[] detailTextureNorms = new Texture2D[terrainAlphaMapLayers];
        detailTextureNorms[0] = forestTextureNrm;
        detailTextureNorms[1] = snowTextureNrm;
        detailTextureNorms[2] = waterTextureNrm;

        // Create SplatPrototype layers
        splats = new SplatPrototype[terrainAlphaMapLayers];
        for (i = 0; i < terrainAlphaMapLayers; i++) {

            sp = new SplatPrototype();
            sp.texture = detailTextures[i];
            sp.normalMap = detailTextureNorms[i];
            // Every layer repeats its texture every 12 by 12 world units.
            sp.tileSize = new Vector2(12, 12);
            sp.tileOffset = Vector2.zero;
            splats[i] = sp;
        }

        // Painting needs the layer count and splatmapData already set up by StartLoad.
        PaintBaseTextures();
    }

    /// <summary>
    /// Sets the base weight mix for every alphamap cell from the elevation grid, normalises it to
    /// sum to 1, then hands a blank per-cell strength grid to PaintSlopes for the slope overlay.
    /// </summary>
    private void PaintBaseTextures() {
        // Starts all zero; PaintSlopes marks slope cells with 1 and the anti-aliasing adds 0.5 and
        // 0.3 edge values.
        float[,] snowStrength = new float[terrainAlphaMapWidth, terrainAlphaMapHeight];

        // For each point on the alphamap...
        for (int y = 0; y < terrainAlphaMapHeight; y++) {
            for (int x = 0; x < terrainAlphaMapWidth; x++) {
                // Normalise x/y coordinates to range 0-1 
                float y_01 = (float)y / terrainAlphaMapHeight;
                float x_01 = (float)x / terrainAlphaMapWidth;

                // Scales the alphamap cell to the elevation grid; since the fractions are below 1,
                // the indices stay below width and height.
                int quadX = (int)(x_01 * elevationDataRo.width);
                int quadY = (int)(y_01 * elevationDataRo.height);
                // The elevation values sit in one row-major array, so a row index times width plus
                // a column index gives the sample.
                int height = elevationDataRo.metres[quadY * elevationDataRo.width + quadX];

                // Values strictly between 20000 and 100000 count as water. Exactly 100000 counts
                // as neither water nor snow.
                bool inWater = height < 100000 && height > 20000;

                float snowAmount = 0;
                if (height > 100000) {
                    // Integer division truncates: 160000 gives 16 - 10 = 6, so snowAmount is 0.6,
                    // while 159999 gives 5 and 0.5.
                    int metresOverOneKm = (height / 10000) - 10;
                    snowAmount = metresOverOneKm / 10f;
                }
                // Values under 0.6 are dropped, so snow starts at 160000 and rises in 0.1 steps.
                if (snowAmount < 0.6f) {
                    snowAmount = 0;
                }

                // Setup an array to record the mix of texture weights at this point
                float[] splatWeights = new float[terrainAlphaMapLayers];
                splatWeights[0] = 0;
                splatWeights[1] = 0;
                splatWeights[2] = 0;
                splatWeights[3] = 0;


                // CHANGE THE RULES BELOW TO SET THE WEIGHTS.

                if (inWater) {
                    // Water cells get only layer 2; every other cell starts with 0.8 on layer 1.
                    splatWeights[2] = 1;
                } else {
                    splatWeights[1] = 0.8f;

                }
                
                // For height 170000: snowAmount 0.7, reduction 0.03, weights become 0.7 and 0.024,
                // and normalising gives about 0.967 on layer 0 and 0.033 on layer 1.
                if (snowAmount > 0) {
                    float reduction = (1f - snowAmount) / 10f;
                    splatWeights[0] = snowAmount;
                    splatWeights[1] = splatWeights[1] * reduction;
                    splatWeights[2] = splatWeights[2] * reduction;
                }

                // Sum of all textures weights must add to 1, so calculate normalization factor from sum of weights
                float totalWeight = 0.0f;

                // The total is above zero whenever snowAmount is at most 1, because layer 1 or
                // layer 2 is then non-zero, or layer 0 takes the full weight.
                foreach (float weight in splatWeights) {
                    totalWeight += weight;
                }

                // Loop through each terrain texture
                for (int i = 0; i < terrainAlphaMapLayers; i++) {

                    // Normalize so that sum of all texture weights = 1
                    splatWeights[i] /= totalWeight;

                    // Assign this point to the splat map array
                    splatmapData[x, y, i] = splatWeights[i];
                }
            }
        }

        // The same splatmapData is overwritten in place where slopes lie.
        PaintSlopes(splatmapData, snowStrength);
    }

    /// <summary>
    /// Rasterises every slope outline into snowStrength, softens its stair-stepped edges, then
    /// overrides the weights of marked cells: a full-strength cell gets 0.97 on layer 1, and a cell
    /// between 0.4 and 0.6 gets an even layer 0/1 mix.
    /// </summary>
    private void PaintSlopes(float[,,] splatmapData, float[,] snowStrength) {
        // A null slope list is treated as empty.
        foreach (SlopeRo slope in area.slopes ?? new SlopeRo[0])
        {
            foreach (PolygonRo polygon in slope.polygons)
            {
                LatLonRo[] outerPointRos = decompressPointList(polygon.outer);
                // At least three points are needed to enclose an area; undecodable outlines come
                // back empty and are skipped here.
                if (outerPointRos.Length > 2)
                {
                    PaintSlopeFromPolygon(outerPointRos, splatmapData, snowStrength);
                }
            }
        }

        float[] totallyBlue = new float[terrainAlphaMapLayers];
        totallyBlue[0] = 0;
        totallyBlue[1] = 0.97f;

        float[] blueishGreyish = new float[terrainAlphaMapLayers];
        blueishGreyish[0] = 0.48f;
        blueishGreyish[1] = 0.49f;

        // The first pass puts 0.5 into empty cells next to full cells; the second puts 0.3 into
        // cells below 0.2 next to cells above 0.4. Cells at 0.3 match neither branch below and
        // keep their base weights.
        antiAliasSnow(snowStrength, 0.8f, 0.5f, 0.5f);
        antiAliasSnow(snowStrength, 0.4f, 0.2f, 0.3f);



        // The strength grid is read with the row index first here and in the anti-aliasing, which
        // mirrors how the scanline fill writes it.
        for (int xIndex = 0; xIndex < terrainAlphaMapWidth; xIndex++) {
            for (int zIndex = 0; zIndex < terrainAlphaMapHeight; zIndex++) {
                if (snowStrength[zIndex, xIndex] < 1.5f) {
                    if (snowStrength[zIndex, xIndex] > 0.6f) {
                        for (int textureIndex = 0; textureIndex < terrainAlphaMapLayers; textureIndex++) {
                            splatmapData[zIndex, xIndex, textureIndex] = totallyBlue[textureIndex];
                        }
                    } else if (snowStrength[zIndex, xIndex] > 0.4f) {
                        for (int textureIndex = 0; textureIndex < terrainAlphaMapLayers; textureIndex++) {
                            splatmapData[zIndex, xIndex, textureIndex] = blueishGreyish[textureIndex];
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns a base64 string of gzip-compressed UTF-8 text of comma-separated numbers, read in
    /// pairs as lat then lon, into points. Any failure, such as null or bad base64, a corrupt
    /// stream, an unparsable number or an odd count of values, returns an empty array instead of
    /// throwing.
    /// </summary>
    public LatLonRo[] decompressPointList(string gzipBase64) {

        LatLonRo[] latLonRos = null;
        try
        {
            // Read as base64 'byte' data
            byte[] gzipBytes = Convert.FromBase64String(gzipBase64);
            using (var compressedStream = new MemoryStream(gzipBytes))
            {
                using (var zipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
                {
                    using (var resultStream = new MemoryStream())
                    {
                        // The whole stream is decompressed before any text is parsed.
                        copyTo(zipStream, resultStream);

                        string decompressed = Encoding.UTF8.GetString(resultStream.ToArray());
                        // "46.1,7.2,46.2,7.3" becomes four values and two points. float.Parse
                        // follows the current culture's decimal separator.
                        string[] points = decompressed.Split(',');
                        // With an odd count, such as three values, the array has one slot, the
                        // loop reads past the end, and the catch returns an empty array.
                        latLonRos = new LatLonRo[points.Length / 2];


                        int newLatLonIndex = 0;
                        for (int i = 0; i < points.Length; i += 2)
                        {
                            latLonRos[newLatLonIndex] = new LatLonRo(float.Parse(points[i]), float.Parse(points[i + 1]));
                            newLatLonIndex++;
                        }
                    }
                }
            }

            return latLonRos;
        } catch (Exception)
        {
            return new LatLonRo[0];
        }        
    }
         
    /// <summary>
    /// Copies in 2048-byte chunks until Read returns 0 and returns the total bytes copied.
    /// </summary>
    private long copyTo(Stream source, Stream destination) {
        byte[] buffer = new byte[2048];
        int bytesRead;
        long totalBytes = 0;
        while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0) {
            destination.Write(buffer, 0, bytesRead);
            totalBytes += bytesRead;
        }
        return totalBytes;
    }

    /// <summary>
    /// Builds one flat mesh per settlement outline under a "SettlementAreas" holder and attaches a
    /// single label at the centre of the outline's bounds, then hands every settlement to
    /// createTerrain for label creation.
    /// </summary>
    void CreateSettlementAreas() {
        if (area.settlementAreas == null)
        {
            return;
        }
        // The loop walks the converted array, which holds one entry per source area, including
        // entries whose outline failed to decode.
        Transform settlementAreaHolder = new GameObject("SettlementAreas").transform;
        foreach (SettlementArea settlementArea in settlementAreas)
        {
            // An outline that fails to decode gives no points, so the town gets no mesh and no label.
            if (settlementArea.shape.Length == 0)
            {
                continue;
            }
            GameObject go = new GameObject(settlementArea.name);
            go.transform.SetParent(settlementAreaHolder);

            MeshFilter meshFilter = go.AddComponent<MeshFilter>();
            MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();


            Mesh mesh = new Mesh();


            // The same vertex order is used for the triangulation input, the mesh vertices and the
            // UVs, so the triangle indices fit all three.
            Vector2[] newVertices = new Vector2[settlementArea.shape.Length];
            Vector3[] newVertices3 = new Vector3[settlementArea.shape.Length];
            Vector2[] newUVs = new Vector2[settlementArea.shape.Length];

            Vector2 firstPoint = settlementArea.shape[0].ToVector2();
            // The bounds start as a unit box around the first point, mapped without clamping, and
            // then grow to hold every clamped vertex. The label therefore sits at the centre of
            // that box.
            Bounds bounds = new Bounds(GetMapVectorFromLatLon(firstPoint.x, firstPoint.y, 1), new Vector3(1, 1, 1));
            for (int i = 0; i < settlementArea.shape.Length; i++)
            {
                Vector2 v = settlementArea.shape[i].ToVector2();
                newVertices[i] = v;

                // Points outside the map are clamped to its edge, so the mesh never goes past the
                // terrain.
                Vector3 m = GetMapVectorFromLatLon(v.x, v.y, 1, false);
                newVertices3[i] = m;
                // The UVs are the raw lat/lon values, so texture coordinates follow geographic
                // position rather than mesh size.
                newUVs[i] = v;

                bounds.Encapsulate(m);
            }

            // The triangulation runs on the raw lat/lon points, so it works in a 2D plane before
            // any terrain projection.
            Triangulator triangulator = new Triangulator(newVertices);
            int[] newTriangles = triangulator.Triangulate();

            mesh.vertices = newVertices3;
            mesh.triangles = newTriangles;
            mesh.uv = newUVs;

            meshFilter.mesh = mesh;

            meshRenderer.material = Resources.Load("Material/City", typeof(Material)) as Material;
            // A settlement marked NoLabel keeps whatever labels it already has.
            if (settlementArea.renderStrategy != RenderStrategy.NoLabel)
            {
                settlementArea.labels = new Label[1] { new Label { name = settlementArea.name, position = bounds.center } };
            }
        }

        createTerrain.createCityLabels(settlementAreas);
    }

    /// <summary>
    /// Gives each peak one label one unit above the ground under its lat/lon, then hands all peaks
    /// to createTerrain.
    /// </summary>
    void CreatePeaks() {
        if (area.mountainPeaks == null)
        {
            return;
        }
        foreach (MountainPeakRo mountainPeak in area.mountainPeaks)
        {
            mountainPeak.labels = new Label[] { new Label { name = mountainPeak.name, position = GetMapVectorFromLatLon(mountainPeak.lat, mountainPeak.lon, 1) } };
        }

        createTerrain.createPeakLabels(area.mountainPeaks);
    }


    /// <summary>
    /// Gives each point of interest a label one unit above the ground, stores the list in the
    /// static POIRo.all, and hands it to createTerrain.
    /// </summary>
    void CreatePOIs() {
        if (area.pois == null)
        {
            return;
        }
        foreach (POIRo poi in area.pois)
        {
            poi.label = new Label { name = poi.name, position = GetMapVectorFromLatLon(poi.lat, poi.lon, 1) };
        }

        POIRo.all = area.pois; // HACK This is like a static singleton - because we can't get references to non-mono classes elsewhere in unity
        createTerrain.createPOIs(area.pois);
    }

    /// <summary>
    /// Draws one line per slope segment and one per lift, plus two point-type lines marking lift
    /// ends, then publishes them through static fields on Lift and Slope.
    /// </summary>
    void CreateLinesForSlopesAndLifts(bool northAmerica) {
        // Slope line width grows with screen density: at 460 dpi it is 10.
        float width = Screen.dpi / 46f;
        float strength = 1f;

        int fullSlopeCount = 0;
        int segmentCount = 0;
        int liftCount = 0;


        Transform slopeHolder = new GameObject("Slopes").transform;
        foreach (Slope slope in slopes)
        {
            slope.lines = new VectorLine[slope.segments.Length];
            int segmentNum = 0;
            foreach (Segment segment in slope.segments)
            {
                // Every segment gets its slope's rating colour at alpha 0.7.
                Color pisteColour = createTerrain.GetColourForRating(slope.rating);
                slope.lines[segmentNum] =  AddSlopeSegmentForPoints(slope, segment, new Color(pisteColour.r, pisteColour.g, pisteColour.b, 0.7f), width, strength);
                segmentNum++;


                // Runs after each segment, so slots for segments not yet built are still null and
                // are skipped; lines already reparented are reparented again.
                foreach (VectorLine line in slope.lines) {
                    if (line != null) {
                        line.rectTransform.SetParent(slopeHolder);
                    }
                }
                segmentCount++;
            }

            fullSlopeCount++;
        }

        List<Vector3> liftStartBlobs = new List<Vector3>();
        List<Vector3> liftEndBlobs = new List<Vector3>();

        // Lift lines use a fixed width of 4, and their end markers use 1.4 times that.
        width = 4f;

        Color liftColour = northAmerica ? liftColorNa : liftColorNormal;
        Transform liftHolder = new GameObject("Lifts").transform;
        foreach (Lift lift in lifts)
        {
            // Each lift carries at least two points after conversion; the check guards the first
            // and last indexing in AddLiftLineForPoints.
            if (lift.points.Count > 1)
            {
                // Fills the two marker lists with the first and last point of the lift. Because
                // conversion orders lift points from low to high, the start markers are the lower
                // ends.
                AddLiftLineForPoints(lift, liftColour, width, strength, liftStartBlobs, liftEndBlobs);
                liftCount++;

                lift.line.rectTransform.SetParent(liftHolder);
            }
        }

        // Draw blobs for start and end of lifts
        VectorLine liftStartVectorLine = new VectorLine("starts", liftStartBlobs, liftLineEnd, width * 1.4f, LineType.Points, Joins.None);
        // Both marker lines use the same texture and differ only in their point lists.
        VectorLine liftEndVectorLine = new VectorLine("ends", liftEndBlobs, liftLineEnd, width * 1.4f, LineType.Points, Joins.None);
        // Draw3DAuto keeps the markers redrawn every frame, unlike the single Draw3D calls used
        // for the other lines.
        liftStartVectorLine.Draw3DAuto();
        liftEndVectorLine.Draw3DAuto();

        Lift.starts = liftStartVectorLine;
        Lift.ends = liftEndVectorLine;

        if( Application.platform == RuntimePlatform.WindowsEditor )
        {
            Debug.Log("Added " + liftCount + " lifts");
            Debug.Log("Added " + fullSlopeCount + " slopes");
            Debug.Log("Added " + segmentCount + " segments");
        }

        // Stored so the next FinishLoad destroys these markers along with the other lines.
        allBlobs.Add(liftStartVectorLine);
        allBlobs.Add(liftEndVectorLine);

        Lift.all = lifts;
        Slope.all = slopes;
    }


    /// <summary>
    /// Draws each street with at least two points under a "Streets" holder. Tunnels are skipped,
    /// the "Eisenbahn" category gets a dashed dark line, and every other street a grey one.
    /// </summary>
    void CreateStreets(bool northAmerica = false) {
        float width = 30f;

        int streetNum = 0;

        List<Vector3> liftStartBlobs = new List<Vector3>();
        List<Vector3> liftEndBlobs = new List<Vector3>();

        Color streetColour = Color.gray;


        Transform streetHolder = new GameObject("Streets").transform;
        foreach (Street street in streets)
        {
            if (street.points.Count > 1)
            { 
                if (street.type == "Tunnel")
                {
                    continue; // No tunnels in HD map currently and this makes them opaque
                }

                if (street.category == "Eisenbahn")
                {

                    // Width is set inside the loop because the two kinds use different densities:
                    // at 345 dpi a train line is 5 wide and a street is about 9.9 wide.
                    width = Screen.dpi / 69f;
                    AddTrainLineForPoints(street, new Color(0.1f, 0.1f, 0.1f, 0.7f), width, 1f, liftStartBlobs, liftEndBlobs);
                }
                else
                {
                    width = Screen.dpi / 35f;
                    streetColour = new Color(0.7f, 0.7f, 0.7f, 0.7f);
                    AddStreetLineForPoints(street, streetColour, width, 1f, liftStartBlobs, liftEndBlobs);
                }

                streetNum++;

                // Skipped tunnels never get a line, so only drawn streets are reparented.
                street.line.rectTransform.SetParent(streetHolder);
            }
        }
    }



    /// <summary>
    /// Draws a spline through the segment's points with twice as many steps as points, colours it,
    /// renders it once in 3D, and records it in allLines for later destruction.
    /// </summary>
    VectorLine AddSlopeSegmentForPoints(Slope slope, Segment segment, Color color, float width, float height) {
        List<Vector3> points = segment.points;

        int numSteps = points.Count * 2;

        // The list gets room for numSteps + 1 points, which MakeSpline fills with a curve through
        // every source point.
        VectorLine line = new VectorLine(slope.name, new List<Vector3>(numSteps + 1), lineTexture, width, LineType.Continuous, Joins.Fill);
        line.MakeSpline((points).ToArray(), numSteps);
        line.SetColor(color);
        line.Draw3D();

        allLines.Add(line);

        return line;
    }

    /// <summary>
    /// Like the slope segment drawing, but it also records the lift's first and last points for the
    /// end markers and stores the line on the lift.
    /// </summary>
    void AddLiftLineForPoints(Lift lift, Color color, float width, float height, List<Vector3> liftStartBlobs, List<Vector3> liftEndBlobs) {
        List<Vector3> points = lift.points;

        liftStartBlobs.Add(points[0]);
        liftEndBlobs.Add(points[points.Count - 1]);

        int numSteps = points.Count * 2;

        VectorLine line = new VectorLine(lift.name, new List<Vector3>(numSteps + 1), lineTexture, width, LineType.Continuous, Joins.Fill);
        line.MakeSpline((points).ToArray(), numSteps);
        line.SetColor(color);
        line.Draw3D();
        lift.line = line;

        allLines.Add(line);
    }


    /// <summary>
    /// Uses welded joins instead of filled joins, and stores the line on the street.
    /// </summary>
    void AddStreetLineForPoints(Street street, Color color, float width, float height, List<Vector3> liftStartBlobs, List<Vector3> liftEndBlobs) {
        List<Vector3> points = street.points;

        int numSteps = points.Count * 2;

        VectorLine line = new VectorLine(street.name, new List<Vector3>(numSteps + 1), lineTexture, width, LineType.Continuous, Joins.Weld);
        line.MakeSpline((points).ToArray(), numSteps);
        line.SetColor(color);
        line.Draw3D();

        street.line = line;
        allLines.Add(line);
    }

    /// <summary>
    /// Draws train lines with the dash texture and sets no colour, so the line keeps its default
    /// colour.
    /// </summary>
    void AddTrainLineForPoints(Street street, Color color, float width, float height, List<Vector3> liftStartBlobs, List<Vector3> liftEndBlobs) {
        List<Vector3> points = street.points;

        int numSteps = points.Count * 2;

        VectorLine line = new VectorLine("Eisenbahn: " + street.name, new List<Vector3>(numSteps + 1), dashTexture, width, LineType.Continuous, Joins.Weld);
        line.MakeSpline((points).ToArray(), numSteps);

        // The texture scale makes the dash texture repeat along the line instead of stretching
        // over its full length.
        line.textureScale = 6;
        line.Draw3D();

        street.line = line;
        allLines.Add(line);

    }

    /// <summary>
    /// Keeps lat in x and lon in y as plain numbers, adds filler points so long gaps follow the
    /// terrain, then projects every point onto the ground with the given height offset.
    /// </summary>
    public List<Vector3> getPointsForStreets(LatLonRo[] points, float height) {
        List<Vector3> linePoints = new List<Vector3>();
        foreach (LatLonRo point in points)
        {
            linePoints.Add(new Vector3(point.lat, point.lon));
        }

        List<Vector3> pointsWithExtraPointsIfNeeded = addPointsToAvoidLineCuttingTerrain(linePoints);

        List<Vector3> newLinePoints = new List<Vector3>();
        foreach (Vector3 m in pointsWithExtraPointsIfNeeded)
        {
            Vector3 v = GetMapVectorFromLatLon(m.x, m.y, height);
            newLinePoints.Add(v);
        }

        return newLinePoints;
    }

    /// <summary>
    /// Same densify-and-project path as for streets, but "HIGHGONDOLA" and "ZIP" lifts become a
    /// sagging cable between their two ends. The result always runs from the lower end to the
    /// higher end.
    /// </summary>
    public List<Vector3> getPointsWithFillerPointsIfNeeded(LatLonRo[] points, float height, string liftType = "") {

        List<Vector3> linePoints = new List<Vector3>();
        foreach (LatLonRo point in points)
        {
            linePoints.Add(new Vector3(point.lat, point.lon));
        }

        List<Vector3> pointsWithExtraPointsIfNeeded = addPointsToAvoidLineCuttingTerrain(linePoints);

        List<Vector3> newLinePoints = new List<Vector3>();

        // For these two types only the first and last points are used, and the filler points are
        // ignored.
        if (liftType.Equals("HIGHGONDOLA") || liftType.Equals("ZIP"))
        {
            Vector3 start = GetMapVectorFromLatLon(pointsWithExtraPointsIfNeeded[0].x, pointsWithExtraPointsIfNeeded[0].y, height);
            Vector3 end = GetMapVectorFromLatLon(pointsWithExtraPointsIfNeeded[pointsWithExtraPointsIfNeeded.Count - 1].x, pointsWithExtraPointsIfNeeded[pointsWithExtraPointsIfNeeded.Count - 1].y, height);
            // Twenty-one evenly spaced samples, including both ends.
            for (int i = 0; i <= 20; i++)
            {
                float lerpFactor = i / 20f;
                Vector3 startAndEndLine = Vector3.Lerp(start, end, lerpFactor);
                float upDown = 0;
                // The sag rises from 0 at both ends to its deepest at the middle: at t 0.25 it is
                // sqrt(0.25) times 7, which is 3.5, and at t 0.5 about 4.95.
                if (lerpFactor > 0.5)
                {
                    upDown = Mathf.Sqrt(1 - lerpFactor) * 7;
                }
                else
                {
                    upDown = Mathf.Sqrt(lerpFactor) * 7;
                }

                Vector3 newPoint = new Vector3(startAndEndLine.x, startAndEndLine.y - upDown, startAndEndLine.z);
                // The ground under the same fraction of the lat/lon path, used so the cable never
                // dips below the terrain.
                Vector3 geoPoints = GetMapVectorFromLatLon(Mathf.Lerp(pointsWithExtraPointsIfNeeded[0].x, pointsWithExtraPointsIfNeeded[pointsWithExtraPointsIfNeeded.Count - 1].x, lerpFactor), Mathf.Lerp(pointsWithExtraPointsIfNeeded[0].y, pointsWithExtraPointsIfNeeded[pointsWithExtraPointsIfNeeded.Count - 1].y, lerpFactor), height);
                if (geoPoints.y > newPoint.y)
                {
                    newLinePoints.Add(geoPoints);
                }
                else
                {
                    newLinePoints.Add(newPoint);
                }
            }
        }
        else
        {
            foreach (Vector3 m in pointsWithExtraPointsIfNeeded)
            {
                Vector3 v = GetMapVectorFromLatLon(m.x, m.y, height);
                newLinePoints.Add(v);
            }
        }

        // Always start from the lower end
        if (newLinePoints[0].y > newLinePoints[newLinePoints.Count - 1].y)
        {
            // Reversing makes index 0 the lower end, which the lift markers and plates depend on.
            newLinePoints.Reverse();
        }
        return newLinePoints;
    }

    /// <summary>
    /// Adds points along any pair of input points that lie more than 0.001 apart in raw lat/lon
    /// units, so projected lines follow the terrain instead of cutting through hills. It needs at
    /// least one point, since the last point is read unconditionally.
    /// </summary>
    public List<Vector3> addPointsToAvoidLineCuttingTerrain(List<Vector3> linePoints) {
        List<Vector3> slopePointsWithExtra = new List<Vector3>();
        for (int i = 0; i < linePoints.Count - 1; i++)
        {
            // The loop stops before the last index, so the modulo never wraps around.
            int nextIndex = (i + 1) % linePoints.Count;

            Vector3 start = linePoints[i];
            Vector3 end = linePoints[nextIndex];

            float dist = Vector3.Distance(start, end);

            // A gap of 0.0035 gives 3, and MakePointsBetween then returns 5 points covering the
            // segment without its end.
            int pointsToAdd = (int)(dist / 0.001f);
            if (pointsToAdd > 0)
            {
                List<Vector3> pointsToAvoidCover = MakePointsBetween(start, end, pointsToAdd);
                slopePointsWithExtra.AddRange(pointsToAvoidCover);
            }
            else
            {
                // A short gap keeps only its start point; the next pair, or the final add,
                // supplies the end.
                slopePointsWithExtra.Add(start);
            }
        }
        // Every segment leaves out its end point, so the last input point has to be added here.
        slopePointsWithExtra.Add(linePoints[linePoints.Count - 1]);
        return slopePointsWithExtra;
    }


    /// <summary>
    /// Replaces y with the heightmap value at the point's x and z.
    /// </summary>
    public Vector3 VectorWithTerrainHeight(Vector3 point) {
        float height = GetTerrainHeight(point.x, point.z);
        return new Vector3(point.x, height, point.z);
    }

    public float GetTerrainHeight(float x, float z) {
        // x and z are divided by terrainHeight to get fractions, which are scaled to the heightmap
        // size and rounded to the nearest sample.
        float z_01 = z / terrainHeight;
        float x_01 = x / terrainHeight;

        // Height is 0-1 normalized. Save to convert below
        return terrainHeight * terrainHeights[Mathf.RoundToInt(x_01*terrainHeightMapWidth), Mathf.RoundToInt(z_01 * terrainHeightMapHeight)];
    }

    /// <summary>
    /// Returns pointCount + 2 points at fractions i / (pointCount + 2), so the start is included
    /// and the end is not: with 3, the fractions are 0, 0.2, 0.4, 0.6 and 0.8.
    /// </summary>
    public static List<Vector3> MakePointsBetween(Vector3 start, Vector3 end, int pointCount) {
        List<Vector3> points;

        int steps = pointCount + 2; // Make one point between, then also the ends
        points = new List<Vector3>(steps); // plus the start and end points
        float percent = 0.0f;
        for (int i = 0; i < steps; i++)
        {
            percent = Mathf.InverseLerp(0, steps, i);
            points.Add((1 - percent) * start + percent * end);
        }

        return points;
    }

    /// <summary>
    /// Projects onto the ground with no vertical offset.
    /// </summary>
    private Vector3 GetMapVectorFromLatLon(float lat, float lon) {
        return GetMapVectorFromLatLon(lat, lon, 0);
    }

    /// <summary>
    /// Maps lat/lon to a world position. Latitude runs from the top of the map at x 0 to the bottom
    /// at heightmap width, longitude along z, and both are scaled by stretchFactor. The height
    /// comes from a raycast at the clamped position plus yOffset.
    /// </summary>
    private Vector3 GetMapVectorFromLatLon(float lat, float lon, float yOffset, bool canBeOutsideOfMapBounds = true) {

        // A fraction from 0 at the bottom or left bound to 1 at the top or right bound; values
        // outside the map fall outside 0..1.
        float yPosition = (lat - this.bottomLat) / (this.topLat - this.bottomLat);
        float xLongitude = (lon - this.leftLon) / (this.rightLon - this.leftLon);

        // With clamping, the returned x and z land on the map edge; without it they can lie off
        // the map.
        if (!canBeOutsideOfMapBounds)
        {
            if ((xLongitude > 0 && xLongitude < 1 && yPosition > 0 && yPosition < 1) == false)
            {
                xLongitude = Mathf.Clamp01(xLongitude);
                yPosition = Mathf.Clamp01(yPosition);
            }
        }

        float z = xLongitude * terrainHeightMapHeight;
        float x = (1.0f - yPosition) * terrainHeightMapWidth;

        // The raycast always uses clamped coordinates, so an off-map point gets the height of the
        // nearest edge.
        xLongitude = Mathf.Clamp01(xLongitude);
        yPosition = Mathf.Clamp01(yPosition);

        float clampedZ = xLongitude * terrainHeightMapHeight;
        float clampedX = (1.0f - yPosition) * terrainHeightMapWidth;

        Vector3 realPosition = Vector3.zero;
        // Casts from y 15000 downwards over 20000 units against the height layer only. A miss
        // leaves y at 0, so the point sits at just yOffset.
        Ray ray = new Ray(new Vector3(clampedX * stretchFactor, 15000, clampedZ * stretchFactor), Vector3.down);

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 20000, heightLayerMask)) {
            realPosition = hit.point;
        }

        if (realPosition.y < lowestGeoPoint)
        {
            lowestGeoPoint = realPosition.y;
        }

        return new Vector3(x * stretchFactor, realPosition.y + yOffset, z * stretchFactor);
    }

    /// <summary>
    /// Fills the outline's interior in snowStrength with a scanline fill: integer grid points, one
    /// row per integer z between the outline's lowest and highest z, and filled spans between
    /// crossing pairs.
    /// </summary>
    public void PaintSlopeFromPolygon(LatLonRo[] polygon, float[,,] splatmapData, float[,] snowStrength) {
        // Scanline polygon fill

        MapPointInt[] intPoints = getPointsAsInts(polygon);

        // Sentinel starts that the first point always replaces.
        int minZ = 1000000; // Setting max values - to be replaced in first loop
        int maxZ = -100000;

        // get lat point bounds
        foreach(MapPointInt mapPoint in intPoints)
        {
            if(mapPoint.z < minZ)
            {
                minZ = mapPoint.z;
            }
            if(mapPoint.z > maxZ)
            {
                maxZ = mapPoint.z;
            }
        }




        List<List<MapPointInt>> scanLines = new List<List<MapPointInt>>();

        populateScanLines(minZ, maxZ, intPoints, scanLines);

        calculateSnowPoints(scanLines, snowStrength);
    }

    /// <summary>
    /// Each row's crossings come sorted by x, so entries 0-1, 2-3 and so on bound the inside spans.
    /// Each span is widened by one cell on both sides, and only spans fully inside the grid are
    /// written.
    /// </summary>
    void calculateSnowPoints(List<List<MapPointInt>> scanLines, float[,] snowStrength) {

        foreach (List<MapPointInt> mapPoints in scanLines)
        {
            for (int i = 0; i < mapPoints.Count; i += 2)
            {
                int zCoord = mapPoints[i].z;

                int startX = mapPoints[i].x;
                int endX = mapPoints[i + 1].x;

                if (startX > 0)
                {
                    startX -= 1;
                }
                if (endX < terrainAlphaMapWidth)
                {
                    endX += 1;
                }

                // A span that reaches outside the grid is skipped whole rather than clipped.
                if (zCoord >= 0 && zCoord < terrainAlphaMapHeight && startX >= 0 && endX < terrainAlphaMapWidth)
                {
                    for (int xCompute = startX; xCompute <= endX; xCompute++)
                    {
                        snowStrength[zCoord, xCompute] = 1f;
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each row z, finds where every polygon edge crosses it. The modulo pairs the last point
    /// with the first, which closes the outline.
    /// </summary>
    void populateScanLines(int minZ, int maxZ, MapPointInt[] intPoints, List<List<MapPointInt>> scanLines) {
        for (int z = minZ; z <= maxZ; z++) {
            List<MapPointInt> scanLinePoints = new List<MapPointInt>();
            for (int counter = 0; counter < intPoints.Length; counter++) {
                int nextIndex = (counter + 1) % intPoints.Length;

                MapPointInt mapPoint = intPoints[counter];
                MapPointInt nextMapPoint = intPoints[nextIndex]; // % count so we can start again

                float deltaX = nextMapPoint.x - mapPoint.x;
                float deltaZ = nextMapPoint.z - mapPoint.z;
                // Computed for every edge, but kept only if the test below passes.
                float xIntersection = mapPoint.x + deltaX / deltaZ * (z - mapPoint.z);
                int intX = Mathf.FloorToInt(xIntersection);
                // The half-open test counts an edge when one end is at or below z and the other is
                // above it. A shared vertex then counts once, horizontal edges never pass, and the
                // row at maxZ gets no crossings.
                if ((mapPoint.z <= z && nextMapPoint.z > z) ||
                        (nextMapPoint.z <= z && mapPoint.z > z)) {
                    scanLinePoints.Add(new MapPointInt(intX, z));
                }
            }

            // Sorting pairs the crossings from left to right for calculateSnowPoints.
            scanLinePoints.Sort((a, b) => a.x.CompareTo(b.x));

            scanLines.Add(scanLinePoints);
        }
    }

    MapPointInt[] getPointsAsInts(LatLonRo[] points) {
        MapPointInt[] intPoints = new MapPointInt[points.Length];
        for (int counter = 0; counter < points.Length; counter++)
        {
            intPoints[counter] = ToMapPointInt(points[counter]);
        }
        return intPoints;
    }

    /// <summary>
    /// Floors the projected position to whole heightmap cells. The first value follows inverted
    /// latitude and the second longitude, the same orientation as GetMapVectorFromLatLon, without a
    /// raycast.
    /// </summary>
    MapPointInt ToMapPointInt(LatLonRo latLonRo) {
        float lat = latLonRo.lat;
        float lon = latLonRo.lon;
        float yPosition = (lat - this.bottomLat) / (this.topLat - this.bottomLat);
        float xLongitude = (lon - this.leftLon) / (this.rightLon - this.leftLon);

        return new MapPointInt(Mathf.FloorToInt((1.0f - yPosition) * terrainHeightMapHeight), Mathf.FloorToInt(xLongitude * terrainHeightMapWidth));
    }

    /// <summary>
    /// Same projection as ToMapPointInt, but without rounding.
    /// </summary>
    MapPoint ToMapPoint(float lat, float lon) {
        float yPosition = (lat - this.bottomLat) / (this.topLat - this.bottomLat);
        float xLongitude = (lon - this.leftLon) / (this.rightLon - this.leftLon);

        return new MapPoint((1.0f - yPosition) * terrainHeightMapHeight, xLongitude * terrainHeightMapWidth);
    }

    /// <summary>
    /// Softens the stair-step edges of the filled slope cells in place. Each interior cell is
    /// compared with its left, upper, upper-left and upper-right neighbours, and a cell below
    /// lowerLimit is set to newValue when the two neighbours its rule names are above upperLimit.
    /// </summary>
    public void antiAliasSnow(float[,] snowStrength, float upperLimit, float lowerLimit, float newValue) {
        // The loops leave a border so that the -1 and +1 neighbour reads stay inside the grid.
        for (int xCompute = 1; xCompute < terrainHeightMapWidth - 2; xCompute++) {
            for (int zCompute = 1; zCompute < terrainHeightMapHeight - 2; zCompute++) {
                if (snowStrength[zCompute, xCompute] < 1.5f)
                {
                    if (snowStrength[zCompute, xCompute - 1] < 1.5f &&
                        snowStrength[zCompute - 1, xCompute - 1] < 1.5f &&
                        snowStrength[zCompute - 1, xCompute + 1] < 1.5f) {

                        // towards east
                        if (snowStrength[zCompute, xCompute - 1] < lowerLimit &&
                            snowStrength[zCompute, xCompute] > upperLimit &&
                            snowStrength[zCompute - 1, xCompute - 1] > upperLimit
                            ) {
                            // With limits 0.8 and 0.5, a cell and its upper-left neighbour at 1
                            // raise an empty left neighbour to 0.5. Later cells in the same pass
                            // see the changed value.
                            snowStrength[zCompute, xCompute - 1] = newValue;
                        }

                        // towards south
                        if (snowStrength[zCompute - 1, xCompute] < lowerLimit &&
                            snowStrength[zCompute, xCompute] > upperLimit &&
                            snowStrength[zCompute - 1, xCompute - 1] > upperLimit
                            ) {
                            snowStrength[zCompute - 1, xCompute] = newValue;
                        }

                        // towards west
                        if (snowStrength[zCompute, xCompute] > upperLimit &&
                            snowStrength[zCompute - 1, xCompute + 1] > upperLimit &&
                            snowStrength[zCompute - 1, xCompute] < lowerLimit
                            ) {
                            snowStrength[zCompute - 1, xCompute] = newValue;
                        }


                        // towards West
                        if (snowStrength[zCompute, xCompute] < lowerLimit &&
                            snowStrength[zCompute, xCompute - 1] > upperLimit &&
                            snowStrength[zCompute - 1, xCompute] > upperLimit
                            ) {
                            snowStrength[zCompute, xCompute] = newValue;
                        }


                    }
                }

            }
        }
    }

    /// <summary>
    /// Returns a copy with every point shifted by 0.0001 in both lat and lon.
    /// </summary>
    public LatLonRo[] fakeFromExisting(LatLonRo[] existing) {
        LatLonRo[] fakePoints = new LatLonRo[existing.Length];

        for (int i = 0; i < existing.Length; i++) {
            fakePoints[i] = new LatLonRo(existing[i].lat + 0.0001f, existing[i].lon + 0.0001f);
        }

        return fakePoints;
    }

    /// <summary>
    /// Builds a centre line between two polylines: for each point of the longer one it finds the
    /// nearest point on the shorter one and takes their average. When both are the same length,
    /// leftPoints is treated as the longer one.
    /// </summary>
    private LatLonRo[] CalculateMidLine(LatLonRo[] leftPoints, LatLonRo[] rightPoints) {

        LatLonRo[] longPoints;
        LatLonRo[] shortPoints;
        if (leftPoints.Length >= rightPoints.Length) {
            longPoints = leftPoints;
            shortPoints = rightPoints;
        } else {
            longPoints = rightPoints;
            shortPoints = leftPoints;
        }

        LatLonRo[] midLine = new LatLonRo[longPoints.Length];

        for (int i = 0; i < longPoints.Length; i++)
        {
            LatLonRo pointFromLong = longPoints[i];
            LatLonRo pointFromShort = getPointOnOtherLine(pointFromLong, shortPoints);

            midLine[i] = midPointOf(pointFromLong, pointFromShort);
        }
        return midLine;
    }

    /// <summary>
    /// Tests every segment of otherLine and keeps the closest projection. With fewer than two
    /// points no segment is tested, and (0, 0) is returned.
    /// </summary>
    public LatLonRo getPointOnOtherLine(LatLonRo baseLatLon, LatLonRo[] otherLine) {
        DistanceResult resultPoint = new DistanceResult(0f, 0f, 100000000000f);

        for (int i = 0; i < otherLine.Length - 1; i++)
        {
            LatLonRo pointA = otherLine[i];
            LatLonRo pointB = otherLine[i + 1];

            DistanceResult resultForSegment = this.getNearestPoint(pointA.lat, pointA.lon, pointB.lat, pointB.lon, baseLatLon.lat, baseLatLon.lon);
            if (resultForSegment.distanceSq < resultPoint.distanceSq)
            {
                resultPoint = resultForSegment;
            }
        }

        return new LatLonRo(resultPoint.lat, resultPoint.lon);
    }

    public LatLonRo midPointOf(LatLonRo start, LatLonRo end) {
        // Note, this is not real midpointing because we are using a Mercator type projection, but will be fine for these tiny areas
        return new LatLonRo((start.lat + end.lat) / 2f, (start.lon + end.lon) / 2f);
    }

    /// <summary>
    /// Projects the point onto the segment and clamps the result to its ends. For the segment
    /// (0,0)-(2,0) and the point (1,1), param is 2/4 = 0.5, giving (1,0) at squared distance 1.
    /// </summary>
    private DistanceResult getNearestPoint(float lineStartX, float lineStartY, float lineEndX, float lineEndY, float pointX, float pointY) {

        float A = pointX - lineStartX; //From start to p
        float B = pointY - lineStartY;
        float C = lineEndX - lineStartX; // From start to end
        float D = lineEndY - lineStartY;

        float dot = A * C + B * D; // Dot product
        float len_sq = C * C + D * D; // Line length squared
        float param = dot / len_sq;

        float xx, yy;

        // A zero-length segment makes param NaN, so it is caught here explicitly and the start is
        // used.
        if (param < 0 || (lineStartX == lineEndX && lineStartY == lineEndY))
        {
            // Closest point is "start"
            xx = lineStartX;
            yy = lineStartY;
        }
        else if (param > 1)
        {
            // Closest point is "end"
            xx = lineEndX;
            yy = lineEndY;
        }
        else
        {
            // Closest point is somewhere in middle
            xx = lineStartX + param * C; // Mid is start + param along the line
            yy = lineStartY + param * D;
        }

        float dx = pointX - xx;
        float dy = pointY - yy;

        return new DistanceResult(xx, yy, dx * dx + dy * dy);
    }

    /// <summary>
    /// Converts each lift with at least two decoded points into a Lift raised 0.2 above the ground,
    /// with its cable shape, its lower-end-first order and its middle point. Lifts that fail to
    /// decode are dropped.
    /// </summary>
    public Lift[] getInternalLiftReps(LiftRo[] lifts) {
        if (lifts == null)
        {
            return new Lift[0];
        }
        List<Lift> internalLifts = new List<Lift>();

        for (int i = 0; i < lifts.Length; i += 1)
        {
            LiftRo lift = lifts[i];
            // Every lift's type is recorded in the static Lift.loadedTypes, even when the lift
            // itself is dropped below.
            Lift.loadedTypes.Add(lift.liftType);

            LatLonRo[] points = decompressPointList(lift.points);

            if (points.Length > 1)
            {
                List<Vector3> overlaidPointsIfNeeded = getPointsWithFillerPointsIfNeeded(points, 0.2f, lift.liftType);


                MiddleLineResult middleResult = middleOfLine(overlaidPointsIfNeeded);
                internalLifts.Add(new Lift(lift.id, overlaidPointsIfNeeded, lift.name, lift.shortName, lift.liftType, middleResult.middle, middleResult.start, middleResult.end));
            }
        }

        return internalLifts.ToArray();
    }

    /// <summary>
    /// Converts streets with at least two decoded points into Streets raised 0.9 above the ground;
    /// the rest are dropped.
    /// </summary>
    public Street[] getInternalStreetReps(StreetRo[] streets) {
        List<Street> internalStreets = new List<Street>();

        if (streets == null)
        {
            return new Street[0];
        }

        for (int i = 0; i < streets.Length; i += 1)
        {
            StreetRo street = streets[i];

            LatLonRo[] points = decompressPointList(street.points);

            if (points.Length > 1)
            {
                List<Vector3> geoPoints = getPointsForStreets(points, 0.9f);

                internalStreets.Add(new Street(street.id, geoPoints, street.name, street.shortName, street.category, street.type));
            }
        }

        return internalStreets.ToArray();
    }

    /// <summary>
    /// Returns one SettlementArea per source entry, in order. A render strategy that is missing or
    /// does not parse as a RenderStrategy name falls back to Default, and an outline that fails to
    /// decode leaves an empty shape.
    /// </summary>
    public SettlementArea[] getInternalSettlementAreaReps(SettlementAreaRo[] areas) {
        if (areas == null)
        {
            return new SettlementArea[0];
        }

        SettlementArea[] internalAreas = new SettlementArea[areas.Length];

        for (int i = 0; i < areas.Length; i++)
        {
            SettlementAreaRo area = areas[i];
            RenderStrategy renderStrategy = RenderStrategy.Default;
            if (!String.IsNullOrEmpty(area.renderStrategy))
            {
                try
                {
                    renderStrategy = (RenderStrategy)Enum.Parse(typeof(RenderStrategy), area.renderStrategy);
                } catch { }
            }

            internalAreas[i] = new SettlementArea
            {
                id = area.id,
                name = area.name,
                subName = area.subName,
                renderStrategy = renderStrategy,
                shape = decompressPointList(area.polygon.outer)
            };
        }

        return internalAreas;
    }

    /// <summary>
    /// Returns one Slope per source slope. Segments with fewer than two decoded points are left
    /// out, and the rest are raised 0.3 above the ground.
    /// </summary>
    public Slope[] getInternalSlopeReps(SlopeRo[] slopes) {
        if (slopes == null)
        {
            return new Slope[0];
        }

        Slope[] internalSlopes = new Slope[slopes.Length];

        for (int i = 0; i < slopes.Length; i += 1)
        {
            SlopeRo slope = slopes[i];
            // Every slope's rating is recorded in the static Slope.loadedRatings.
            Slope.loadedRatings.Add(slope.rating);


            List<Segment> internalSegments = new List<Segment>();

            int segmentCount = 0;

            foreach (string segmentString in slope.segments)
            {
                LatLonRo[] points = decompressPointList(segmentString);

                if (points.Length > 1)
                {
                    List<Vector3> overlaidPointsIfNeeded = getPointsWithFillerPointsIfNeeded(points, 0.3f);
                    MiddleLineResult middleResult = middleOfLine(overlaidPointsIfNeeded);
                    // The counter moves on even for dropped segments, so ids keep the source
                    // position: if segment 0 fails, the first kept segment of slope "s" is "s-1".
                    internalSegments.Add(new Segment(slope.id + "-" + segmentCount, overlaidPointsIfNeeded, middleResult.middle, middleResult.start, middleResult.end));
                }
                segmentCount++;
            }

            internalSlopes[i] = new Slope(slope.id, slope.shortName, slope.name, slope.rating, slope.isConnector, internalSegments.ToArray());

        }

        return internalSlopes;
    }

    /// <summary>
    /// The segment that holds the halfway point of a line, together with the halfway point itself.
    /// </summary>
    private class MiddleLineResult
    {
        public Vector3 start;
        public Vector3 end;
        public Vector3 middle;
        public MiddleLineResult(Vector3 start, Vector3 end, Vector3 middle)
        {
            this.start = start;
            this.end = end;
            this.middle = middle;
        }
    }

    /// <summary>
    /// Finds the point at half the line's length. It walks the segment lengths until adding the
    /// next one would pass the halfway mark, then interpolates inside that segment; the last
    /// segment is used when the walk runs out. At least two points are needed.
    /// </summary>
    private MiddleLineResult middleOfLine(List<Vector3> points) {
        List<float> distances = new List<float>();

        float overallDistance = 0f;
        for (int i = 1; i < points.Count; i += 1)
        {
            float distanceFor = Vector3.Distance(points[i - 1], points[i]);
            overallDistance += distanceFor;
            distances.Add(distanceFor);
        }

        float halfDistance = overallDistance / 2f;

        float totalCoveredDistance = 0f;
        int segmentCounter = 0;
        // Stops at the second-to-last length, so segmentCounter + 1 is always a valid index.
        for (; segmentCounter < (distances.Count - 1); segmentCounter += 1)
        {
            if (totalCoveredDistance + distances[segmentCounter] > halfDistance)
            {
                break; // Stop searching when we know we're at the segment containing the halfway point
            }

            totalCoveredDistance += distances[segmentCounter];
        }

        Vector3 middleSegmentStart = points[segmentCounter];
        Vector3 middleSegmentEnd = points[segmentCounter + 1];
        float middleSegmentLength = Vector3.Distance(middleSegmentStart, middleSegmentEnd);
        // This works out to halfDistance minus the distance already covered. For points 0, 3, 4
        // and 10 on a line, half is 5 and the walk ends on segment 4-10 with 4 covered, so 1/6 of
        // it lands at 5.
        float metersIntoRestOfSegment = middleSegmentLength - ((totalCoveredDistance + middleSegmentLength) - halfDistance);
        float percentIntoRestOfSegment = metersIntoRestOfSegment / middleSegmentLength;
        Vector3 middle = Vector3.Lerp(middleSegmentStart, middleSegmentEnd, percentIntoRestOfSegment);

        return new MiddleLineResult(middleSegmentStart, middleSegmentEnd, middle);
    }
}
