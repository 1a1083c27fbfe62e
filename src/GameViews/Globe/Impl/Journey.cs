/*
 * Renders one journey as a thin ribbon mesh on the globe surface and tints and clips it each frame
 * through material properties. Start builds the mesh once. The inter-city routes from journeyInfo
 * are joined into one point list with cumulative distances, subdivided into short steps, and
 * extruded sideways into a vertex pair per point. The vertices are then moved relative to a centre
 * transform that is applied to this object. Each frame, Update picks a colour, discovered and
 * travelled proportions and a render queue from the state flags. SetMaterialProperties then uses
 * either a lazily built material shared by every Journey, or a per-instance copy for any other
 * combination.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameResources.MapData;
using UnityEngine;

namespace GameViews.Globe.Impl
{
    public class Journey : MonoBehaviour, IJourneyMutable
    {
        /// <summary>
        /// One sample along the joined route, with its globe coordinates and its distance from the
        /// start of the whole journey rather than from the start of its own route.
        /// </summary>
        private struct RoutePoint
        {
            public Vector2 coord;
            /// <summary>
            /// Divided by journeyInfo.surfaceDistance in AddVertsForPoint to give the U texture
            /// coordinate, which the shader compares against the discovered and travelled
            /// proportions.
            /// </summary>
            public float   distanceAlongRoute;

            public RoutePoint(Vector2 coord, float distanceAlongRoute)
            {
                this.coord              = coord;
                this.distanceAlongRoute = distanceAlongRoute;
            }
        }

        /// <summary>
        /// Collects parallel vertex, normal, tangent and UV lists plus index triangles, and copies
        /// them into a Unity Mesh once building is done. Each AddVert call adds one entry to every
        /// list, so a vertex index is valid in all four lists.
        /// </summary>
        private class GeometryBuildData
        {
            public int numVerts => vertices.Count;
            public ReadOnlyCollection<Vector3> vertices => m_vertices.AsReadOnly();
            public ReadOnlyCollection<Vector3> normals  => m_normals.AsReadOnly();
            public ReadOnlyCollection<Vector3> tangents => m_tangents.AsReadOnly();
            public ReadOnlyCollection<Vector2> uvCoords => m_uvCoords.AsReadOnly();

            public int                                 numTriangles => triangles.Count;
            public ReadOnlyCollection<Triangle> triangles   => m_triangles.AsReadOnly();

            /// <summary>
            /// Returns the new vertex's index, which callers can use in Triangle.
            /// </summary>
            public int AddVert(Vector3 vert, Vector3 normal, Vector3 tangent, Vector2 uvCoord)
            {
                m_vertices.Add(vert);
                m_normals.Add(normal);
                m_tangents.Add(tangent);
                m_uvCoords.Add(uvCoord);
                return m_vertices.Count - 1;
            }

            public int AddTriangle(Triangle triangle)
            {
                m_triangles.Add(triangle);
                return m_triangles.Count - 1;
            }

            /// <summary>
            /// Must be called once, after all vertices and triangles are added, because it rewrites
            /// m_vertices in place. A second call would shift them again.
            /// </summary>
            public Transform3 WriteToMesh(Mesh mesh)
            {
                // Sums all vertices and normalises the sum, giving a unit vector in their average
                // direction. For a route on one side of the globe this points at roughly the
                // middle of the ribbon.
                Vector3 translation = Vector3.zero;
                foreach (var vert in vertices)
                    translation += vert;
                translation = translation.normalized;

                // The returned transform is applied to the GameObject by the caller. The inverse
                // is baked into the vertices, so world positions come out unchanged while the
                // object's pivot sits near the geometry.
                var geomTransformToCenter = Transform3.Translation(translation);
                var geomTransformFromCenter = geomTransformToCenter.Inverse();

                // re-transform vertices
                for (int i = 0; i < vertices.Count; ++i)
                    m_vertices[i] = geomTransformFromCenter.TransformPoint(vertices[i]);

                // The read-only views are copied into arrays because the Mesh setters take arrays.
                mesh.vertices = new List<Vector3>(vertices).ToArray();
                mesh.normals  = new List<Vector3>(normals).ToArray();

                // Mesh tangents are Vector4; w is fixed at 1 for every vertex, so the bitangent
                // sign is the same everywhere.
                var tmpTangents = new List<Vector4>();
                foreach (var tangent in tangents)
                    tmpTangents.Add(new Vector4(tangent.x, tangent.y, tangent.z, 1f));
                mesh.tangents = tmpTangents.ToArray();
                mesh.uv       = new List<Vector2>(uvCoords).ToArray();

                // Flattens each triangle into three consecutive indices in the layout
                // Mesh.triangles expects. The capacity is preset to the exact final size.
                var tmpTriangles = new List<int>();
                tmpTriangles.Capacity = 3 * numTriangles;
                foreach (var tri in triangles)
                {
                    tmpTriangles.Add(tri.index1);
                    tmpTriangles.Add(tri.index2);
                    tmpTriangles.Add(tri.index3);
                }
                mesh.triangles = tmpTriangles.ToArray();

                return geomTransformToCenter;
            }

            private List<Vector3>  m_vertices  = new List<Vector3>();
            private List<Vector3>  m_normals   = new List<Vector3>();
            private List<Vector3>  m_tangents  = new List<Vector3>();
            private List<Vector2>  m_uvCoords  = new List<Vector2>();
            private List<Triangle> m_triangles = new List<Triangle>();

            /// <summary>
            /// An immutable triple of vertex indices into the same build data.
            /// </summary>
            public struct Triangle
            {
                public Triangle(int index1, int index2, int index3)
                {
                    _index1 = index1;
                    _index2 = index2;
                    _index3 = index3;
                }
                public int index1 => _index1;
                public int index2 => _index2;
                public int index3 => _index3;

                private int _index1, _index2, _index3;
            }
        }

        /// <summary>
        /// Longest surface distance allowed between neighbouring route points before
        /// BuildRouteCoordList inserts interpolated points, so curved great-circle paths stay
        /// smooth.
        /// </summary>
        private const float kRoutePointMaxSubdivideDistance = 0.002f;
        /// <summary>
        /// Sideways offset of each vertex from the route centre line, so the ribbon is twice this
        /// wide in world units.
        /// </summary>
        private const float journeyLineHalfWidth            = 0.001f;

        public JourneyManager owner;

        public Color discoveredColor;
        public Color ghostColor;
        public Color selectedGhostColor;
        public Color selectedGhostGroupColor;
        public Color availableNowColor;
        public Color availableLaterColor;
        public Color selectedNowColor;
        public Color selectedLaterColor;
        public Color projectedRouteNowColor;
        public Color projectedRouteLaterColor;

        /// <summary>
        /// Read by Start to build the mesh, so it must be set before Start runs. Changing it later
        /// does not rebuild the geometry, though Update keeps reading its surfaceDistance.
        /// </summary>
        public IJourneyInfo journeyInfo { get; set; } = null;
        public bool         isGhost { get; set; } = false;
        public bool         isSelectedGhost { get; set; } = false;
        public bool         isSelectedGhostGroup { get; set; } = false;
        public bool         isAvailable { get; set; } = false;
        public bool         isAvailableNow { get; set; } = false;
        public bool         isSelectedJourney { get; set; } = false;
        public bool         isPartOfProjectedJourney { get; set; } = false;

        /// <summary>
        /// Plain backing fields written by outside code through the mutable interface. Update
        /// divides them by surfaceDistance to get the proportions sent to the shader.
        /// </summary>
        private float _discoveredDistance = 0f;
        public  float discoveredDistance
        {
            get { return _discoveredDistance; }
            set { _discoveredDistance = value; }
        }

        private float _travelledDistance = 0f;
        public  float travelledDistance
        {
            get { return _travelledDistance; }
            set { _travelledDistance = value; }
        }

        /// <summary>
        /// These values are assigned directly to Material.renderQueue, so they are absolute queue
        /// numbers, not offsets. Unity draws higher queues later, so the order here puts the
        /// selected ghost on top and plain discovered routes at the bottom.
        /// </summary>
        private const int kRenderQueueOffsetBase            = 2003;
        private const int kDiscoveredRenderQueueOffset      = kRenderQueueOffsetBase;
        private const int kGhostRenderQueueOffset           = kRenderQueueOffsetBase + 1;
        private const int kTravelledRenderQueueOffset       = kRenderQueueOffsetBase + 2;
        private const int kAvailableLaterRenderQueueOffset  = kRenderQueueOffsetBase + 3;
        private const int kAvailableNowRenderQueueOffset    = kRenderQueueOffsetBase + 4;
        private const int kProjectedLaterRenderQueueOffset  = kRenderQueueOffsetBase + 5;
        private const int kProjectedNowRenderQueueOffset    = kRenderQueueOffsetBase + 6;
        private const int kSelectedLaterRenderQueueOffset   = kRenderQueueOffsetBase + 7;
        private const int kSelectedNowRenderQueueOffset     = kRenderQueueOffsetBase + 8;
        private const int kSelectedGhostRenderQueueOffset   = kRenderQueueOffsetBase + 9;

        /// <summary>
        /// Both fields receive this object's renderer. m_meshRenderer is toggled in Update, and
        /// m_renderer is the one whose material is swapped.
        /// </summary>
        void Awake()
        {
            m_renderer     = GetComponent<Renderer>();
            m_meshRenderer = GetComponent<MeshRenderer>();
            m_meshRenderer.sortingLayerName = "Journey";
        }

        // Use this for initialization
        void Start()
        {
            // Mesh building happens once here, after Awake, so journeyInfo must already be
            // assigned.
            BuildJourneyFromData();
        }

        // Update is called once per frame
        void Update()
        {
            // Selected, projected and available journeys keep the default proportion of 1 and are
            // drawn in full. The ghost branches and the default branch use the discovered distance
            // instead. For example, 30 discovered out of a surfaceDistance of 120 gives 0.25.
            float discoveredProportion = 1f;
            Color discoveredColor      = this.discoveredColor;

            // A missing journeyInfo yields zero here. That zero then becomes the divisor in the
            // proportions below.
            float surfaceDistance = (journeyInfo != null) ? journeyInfo.surfaceDistance : 0f;

            if (isSelectedJourney)
            {
                if (isAvailableNow)
                {
                    discoveredColor = selectedNowColor;
                }
                else
                {
                    discoveredColor = selectedLaterColor;
                }
            }
            else if (isSelectedGhost)
            {
                discoveredColor     = selectedGhostColor;
                discoveredProportion = discoveredDistance / surfaceDistance;
            }
            else if (isPartOfProjectedJourney)
            {
                if (isAvailableNow)
                {
                    discoveredColor = projectedRouteNowColor;
                }
                else
                {
                    discoveredColor = projectedRouteLaterColor;
                }
            }
            else if (isAvailable)
            {
                if (isAvailableNow)
                {
                    discoveredColor = availableNowColor;
                }
                else
                {
                    discoveredColor = availableLaterColor;
                }
            }
            else if (isGhost)
            {
                discoveredColor      = ghostColor;
                discoveredProportion = discoveredDistance / surfaceDistance;
            }
            else
            {
                discoveredProportion = discoveredDistance / surfaceDistance;
            }

            // A selected ghost never shows a travelled part. Every other state shows
            // travelledDistance as a fraction of the journey length.
            float travelledProportion = isSelectedGhost ? 0f : travelledDistance / surfaceDistance;

            // The queue comes from a separate precedence chain that checks projected before
            // selected. A journey that is both selected and projected therefore gets the selected
            // colour but the projected queue.
            int renderQueueOffset = this.renderQueueOffset;

            // don't draw if there's no visible portion
            bool shouldDraw = discoveredProportion > 0f;
            m_meshRenderer.enabled = shouldDraw;

            if (shouldDraw)
            {
                SetMaterialProperties(discoveredProportion, travelledProportion, discoveredColor, renderQueueOffset);
            }
        }

        /// <summary>
        /// Picks the draw order by checking the flags in this order: selected ghost or ghost group,
        /// projected, selected, available, travelled, ghost, discovered. This order differs from
        /// the colour choice in Update.
        /// </summary>
        private int renderQueueOffset
        {
            get
            {
                int renderQueueOffset;

                if (isSelectedGhost || isSelectedGhostGroup)
                {
                    renderQueueOffset = kSelectedGhostRenderQueueOffset;
                }
                else if (isPartOfProjectedJourney)
                {
                    if (isAvailableNow)
                    {
                        renderQueueOffset = kProjectedNowRenderQueueOffset;
                    }
                    else
                    {
                        renderQueueOffset = kProjectedLaterRenderQueueOffset;
                    }
                }
                else if (isSelectedJourney)
                {
                    if (isAvailableNow)
                    {
                        renderQueueOffset = kSelectedNowRenderQueueOffset;
                    }
                    else
                    {
                        renderQueueOffset = kSelectedLaterRenderQueueOffset;
                    }
                }
                else if (isAvailable)
                {
                    if (isAvailableNow)
                    {
                        renderQueueOffset = kAvailableNowRenderQueueOffset;
                    }
                    else
                    {
                        renderQueueOffset = kAvailableLaterRenderQueueOffset;
                    }
                }
                else if (travelledDistance > 0f)
                {
                    renderQueueOffset = kTravelledRenderQueueOffset;
                }
                else if (isGhost)
                {
                    renderQueueOffset = kGhostRenderQueueOffset;
                }
                else
                {
                    renderQueueOffset = kDiscoveredRenderQueueOffset;
                }

                // Without journeyInfo the flags are ignored and the lowest queue is used.
                if (journeyInfo == null)
                {
                    renderQueueOffset = kDiscoveredRenderQueueOffset;
                } else if (journeyInfo.isCustom)
                {
                    // Each custom journey is lifted 10 queues above the table, plus its name
                    // index. An available-now custom journey with name index 2 gets 2007 + 10 + 2
                    // = 2019. No such value matches a shared material, so custom journeys always
                    // take the per-instance material path.
                    renderQueueOffset += 10 + (int)((GameData.Journeys.ICustomJourneyInfo)journeyInfo).nameIndex;
                }
                return renderQueueOffset;
            }
        }

        /// <summary>
        /// Replaces the MeshFilter's mesh with a new one built from journeyInfo. The object's local
        /// position and rotation are then set from the centring transform so the re-centred
        /// vertices land back in place.
        /// </summary>
        private void BuildJourneyFromData()
        {
            var meshFilter = GetComponent<MeshFilter>();

            var mesh = new Mesh();
            meshFilter.mesh = mesh;

            // The route points carry cumulative distances that later become U coordinates along
            // the ribbon.
            List<RoutePoint> routePoints = BuildRoutePointsFromJourneyInfo(journeyInfo);

            GeometryBuildData   geomData         = BuildGeometryDataFromRoutePoints(routePoints);
            // WriteToMesh moves the vertices relative to the returned transform, so the two lines
            // below are needed to put the ribbon back in its world position.
            var geomTransformToCenter = geomData.WriteToMesh(mesh);

            transform.localPosition = geomTransformToCenter.translation;
            transform.localRotation = geomTransformToCenter.rotation;
        }

        /// <summary>
        /// Joins every inter-city route into one continuous list. distanceToRoute shifts each
        /// route's distances so they count from the start of the whole journey. If there are no
        /// routes, the result is null.
        /// </summary>
        private static List<RoutePoint> BuildRoutePointsFromJourneyInfo(IJourneyInfo journeyInfo)
        {
            var routes = journeyInfo.interCityRoutes;
            float distanceToRoute = 0f;
            List<RoutePoint> resultRoutePoints = null;

            foreach (var route in routes)
            {
                var currRoutePoints = BuildRouteCoordList(route, distanceToRoute);

                if (resultRoutePoints == null)
                {
                    resultRoutePoints = currRoutePoints;
                }
                else
                {
                    // remove duplicate route point at junction of this route and the previous
                    resultRoutePoints.RemoveAt(resultRoutePoints.Count - 1);

                    // add route points for this route
                    resultRoutePoints.AddRange(currRoutePoints);
                }

                // Uses the route's own surfaceDistance as the offset for the next route, not the
                // sum of the segment distances measured inside BuildRouteCoordList.
                distanceToRoute += route.surfaceDistance;
            }
            return resultRoutePoints;
        }

        /// <summary>
        /// Returns the route's coordinates with extra points interpolated along each segment, each
        /// point tagged with its cumulative distance starting at distanceToRoute. The route needs
        /// at least one coordinate, since coords[0] is read unconditionally.
        /// </summary>
        private static List<RoutePoint> BuildRouteCoordList(InterCityRoute currRoute, float distanceToRoute)
        {
            var coords = currRoute.routePoints;
            int coordCount = coords.Count;

            var routeCoordList = new List<RoutePoint>();

            // take the first coord of the route
            Vector2 lastCoord = coords[0];
            // Each route's first point gets exactly the offset distance. The caller relies on this
            // when it drops the previous route's duplicate end point.
            routeCoordList.Add(new RoutePoint(lastCoord, distanceToRoute));

            float lastDistanceAlongRoute = distanceToRoute;

            for (int i = 1; i < coordCount; ++i)
            {
                Vector2 nextCoord = coords[i];

                // subdivide between coords into short strips
                float distanceBetweenCoords = GlobeMaths.SurfaceDistanceBetweenCoordinates(lastCoord, nextCoord);
                // Number of steps needed so no step exceeds kRoutePointMaxSubdivideDistance. A
                // segment of 0.005 gives ceil(2.5) = 3.
                int subdivisions = Mathf.CeilToInt(distanceBetweenCoords / kRoutePointMaxSubdivideDistance);

                float fSubdivisions = subdivisions;
                // Inserts the intermediate points for subDiv = 1 up to subdivisions - 2. With 3
                // subdivisions that is one point at lerp 1/3. With 1 or 2 subdivisions no point is
                // inserted and the segment goes straight to its end coordinate.
                for (int subDiv = 1; subDiv < subdivisions - 1; ++subDiv)
                {
                    float lerpFactor = (float)subDiv / fSubdivisions;
                    float distanceAlongRoute = lastDistanceAlongRoute + lerpFactor * distanceBetweenCoords;
                    var routePoint = GlobeMaths.LerpCoordinates(lastCoord, nextCoord, lerpFactor);
                    routeCoordList.Add(new RoutePoint(routePoint, distanceAlongRoute));
                }

                // The segment's end coordinate is always added exactly, so original route points
                // are never lost to interpolation.
                routeCoordList.Add(new RoutePoint(nextCoord, lastDistanceAlongRoute + distanceBetweenCoords));
                lastDistanceAlongRoute += distanceBetweenCoords;
                lastCoord               = nextCoord;
            }

            return routeCoordList;
        }

        /// <summary>
        /// Produces two vertices per route point and two triangles between each consecutive pair.
        /// Three route points give 6 vertices and 4 triangles. The list needs at least two points,
        /// because CalculateRoutePointDirections reads the point after the first.
        /// </summary>
        private GeometryBuildData BuildGeometryDataFromRoutePoints(List<RoutePoint> routePoints)
        {
            int numCoords = routePoints.Count;

            GeometryBuildData geomData = new GeometryBuildData();

            Vector3[] routeDirection = CalculateRoutePointDirections(routePoints);

            AddVertsForPoint(geomData, routePoints[0], routeDirection[0]); // the first coord only adds 2 verts

            // Triangles for a section are added only after the current point's vertices exist,
            // because AddTrianglesForSection indexes the last four vertices.
            for (int i = 1; i < numCoords; ++i)
            {
                AddVertsForPoint(geomData, routePoints[i], routeDirection[i]);
                AddTrianglesForSection(geomData);
            }

            return geomData;
        }

        /// <summary>
        /// Gives each point a world-space heading along the route. The first point uses the
        /// direction to its successor. The last point repeats the final segment's direction. Each
        /// interior point takes the half-way slerp between its incoming and outgoing segment
        /// directions, which mitres the ribbon at corners.
        /// </summary>
        private static Vector3[] CalculateRoutePointDirections(List<RoutePoint> routePoints)
        {
            int routePointsCount = routePoints.Count;
            var routeDirection = new Vector3[routePoints.Count];

            int lastIndex = routePointsCount - 1;
            // prevDir holds the direction of the segment ending at the current point. The initial
            // forward value is overwritten at i == 0 before it is ever read.
            Vector3 prevDir = Vector3.forward;

            for (int i = 0; i <= lastIndex; ++i)
            {
                if (i == 0)
                {
                    Vector3 thisPointWorld = GlobeMaths.CoordinatesToWorld(routePoints[i].coord);
                    var currDir = (GlobeMaths.CoordinatesToWorld(routePoints[i + 1].coord) - thisPointWorld).normalized;
                    routeDirection[i] = currDir;
                    prevDir = currDir;
                }
                else if (i == lastIndex)
                {
                    routeDirection[i] = prevDir;
                }
                else
                {
                    Vector3 thisPoint = GlobeMaths.CoordinatesToWorld(routePoints[i].coord);
                    var dir1 = (GlobeMaths.CoordinatesToWorld(routePoints[i + 1].coord) - thisPoint).normalized;
                    routeDirection[i] = Vector3.Slerp(prevDir, dir1, 0.5f);
                    prevDir = dir1;
                }
            }

            return routeDirection;
        }

        private void AddVertsForPoint(GeometryBuildData geom, RoutePoint routePoint, Vector3 routeDirection)
        {
            Vector3 point    = GlobeMaths.CoordinatesToWorld(routePoint.coord);
            // The world position itself serves as the surface normal, so the ribbon faces outward
            // from the origin.
            Vector3 normal   = point;
            // Perpendicular to both the heading and the normal, so offsetting along it widens the
            // ribbon sideways across the surface.
            Vector3 tangent  = Vector3.Cross(routeDirection, normal).normalized;

            float u;
            // U runs from 0 at the journey start to 1 at its end. Clamping keeps points whose
            // route-based offsets overshoot the total length inside 0..1.
            if (journeyInfo.surfaceDistance > 0f)
            {
                u = Mathf.Clamp(routePoint.distanceAlongRoute / journeyInfo.surfaceDistance, 0f, 1f);
            }
            else
            {
                // For a zero-length journey, only the first point's two vertices get U = 0,
                // because numVerts is read before they are added. Every later vertex gets 1.
                u = (geom.numVerts > 0) ? 1f : 0f;
            }

            var uvCoord      = new Vector2(u, 0f);

            // Vertex order matters: the +tangent side is added first, then the -tangent side.
            // AddTrianglesForSection depends on that pairing.
            geom.AddVert(point + journeyLineHalfWidth * tangent, normal, tangent, uvCoord);
            geom.AddVert(point - journeyLineHalfWidth * tangent, normal, -tangent, uvCoord);
        }

        /// <summary>
        /// Stitches the most recent two vertex pairs into a quad. It assumes at least four vertices
        /// exist, in the order previous +side, previous -side, current +side, current -side.
        /// </summary>
        private static void AddTrianglesForSection(GeometryBuildData geom)
        {
            int baseVertInd  = geom.numVerts - 4;
            int vertInd      = baseVertInd;       // vertex for previous section, point 1
            int vertInd1     = baseVertInd + 1;   // vertex for previous section, point 2
            int vertInd2     = baseVertInd + 2;   // vertex for this section, point 1
            int vertInd3     = baseVertInd + 3;    // vertex for this section, point 2

            // Both triangles share the same winding, so the quad faces one way.
            geom.AddTriangle(new GeometryBuildData.Triangle(vertInd, vertInd3, vertInd1));
            geom.AddTriangle(new GeometryBuildData.Triangle(vertInd, vertInd2, vertInd3));
        }

        /// <summary>
        /// Uses one of the shared static materials when the state matches one exactly, so instances
        /// in common states can share a material. Any other combination gets a per-instance copy
        /// whose shader properties and queue are rewritten on every call.
        /// </summary>
        private void SetMaterialProperties(float discoveredProportion, float travelledProportion, Color discoveredColor, int renderQueueOffset)
        {
            bool  isZeroDiscovered     = discoveredProportion == 0f;
            bool  isFullyDiscovered    = discoveredProportion == 1f;
            bool  isZeroTravelled      = travelledProportion == 0f;
            bool  isFullyTravelled     = travelledProportion == 1f;
            // This flag means fully discovered with nothing travelled, as computed here.
            bool  isFullyUndiscovered  = isFullyDiscovered && isZeroTravelled;
            bool  isFullyTravelledOnly = isFullyDiscovered && isFullyTravelled;
            bool  isSpecialMat         = false;

            // try to prevent custom materials from being instantiated for discovered and ghost materials
            if (isZeroDiscovered)
            {
                m_renderer.material     = undiscoveredMaterial; 
                m_customMaterial        = null;
                isSpecialMat            = true;
            }
            else if (isFullyUndiscovered)
            {
                // A shared material is chosen only when both the colour and the queue match its
                // preset values exactly. Otherwise the code falls through to the custom material
                // below.
                if (discoveredColor == this.discoveredColor && renderQueueOffset == kDiscoveredRenderQueueOffset)
                {
                    m_renderer.material     = discoveredMaterial; 
                    m_customMaterial        = null;
                    isSpecialMat            = true;
                }
                else if (discoveredColor == this.ghostColor &&  renderQueueOffset == kGhostRenderQueueOffset)
                {
                    m_renderer.material     = ghostMaterial; 
                    m_customMaterial        = null;
                    isSpecialMat            = true;
                }
                else if (discoveredColor == this.availableNowColor &&
                         renderQueueOffset == kAvailableNowRenderQueueOffset)
                {
                    m_renderer.material = availableNowMaterial;
                    m_customMaterial    = null;
                    isSpecialMat        = true;
                }
                else if (discoveredColor == this.availableLaterColor &&
                         renderQueueOffset == kAvailableLaterRenderQueueOffset)
                {
                    m_renderer.material = availableLaterMaterial;
                    m_customMaterial    = null;
                    isSpecialMat        = true;
                }
                else if (discoveredColor == this.projectedRouteLaterColor &&
                         renderQueueOffset == kProjectedLaterRenderQueueOffset)
                {
                    m_renderer.material = projectedLaterMaterial;
                    m_customMaterial    = null;
                    isSpecialMat        = true;
                }
                else if (discoveredColor == this.projectedRouteNowColor &&
                         renderQueueOffset == kProjectedNowRenderQueueOffset)
                {
                    m_renderer.material = projectedNowMaterial;
                    m_customMaterial    = null;
                    isSpecialMat        = true;
                }
                else if (discoveredColor == this.selectedGhostColor &&
                         renderQueueOffset == kSelectedGhostRenderQueueOffset)
                {
                    m_renderer.material = selectedGhostMaterial;
                    m_customMaterial    = null;
                    isSpecialMat        = true;
                }
            }
            else if (isFullyTravelledOnly && renderQueueOffset == kTravelledRenderQueueOffset)
            {
                m_renderer.material = travelledMaterial;
                m_customMaterial    = null;
                isSpecialMat        = true;
            }

            // The custom material is created once and reused on later frames until a shared
            // material replaces it and m_customMaterial is cleared. After that, the next custom
            // state creates a new copy.
            if (!isSpecialMat)
            {
                if (m_customMaterial == null)
                {
                    // there is no shared material for this state, so setup a custom material
                    m_customMaterial = new Material(m_renderer.sharedMaterial);
                    // The copy is made from whatever sharedMaterial the renderer currently holds,
                    // which may be one of the shared presets. Every property the shader reads is
                    // overwritten just below.
                    m_renderer.material = m_customMaterial;
                }
                m_customMaterial.SetFloat("_DiscoveredProportion", discoveredProportion);
                m_customMaterial.SetFloat("_TravelledProportion", travelledProportion);
                m_customMaterial.SetColor("_DiscoveredColor", discoveredColor);
                // The absolute queue from renderQueueOffset, which for custom journeys can lie
                // above the preset range.
                m_customMaterial.renderQueue = renderQueueOffset;
            }
        }

        /// <summary>
        /// Each of these getters builds its material lazily, the first time any Journey asks for
        /// it. It copies that instance's renderer material and colour fields, and every other
        /// instance then reuses the result.
        /// </summary>
        private Material undiscoveredMaterial
        {
            get
            {
                if (_undiscoveredMaterial == null)
                {
                    _undiscoveredMaterial                 = new Material(m_renderer.sharedMaterial);
                    _undiscoveredMaterial.SetFloat("_DiscoveredProportion", 0f);
                    _undiscoveredMaterial.SetFloat("_TravelledProportion", 0f);
                    _undiscoveredMaterial.SetColor("_DiscoveredColor", new Color(0f, 0f, 0f, 0f));
                    // Queue 0 is used only by this preset, so it draws before every other journey
                    // material here.
                    _undiscoveredMaterial.renderQueue = 0;
                }
                return _undiscoveredMaterial;
            }
        }

        private Material discoveredMaterial
        {
            get
            {
                if (_discoveredMaterial == null)
                {
                    _discoveredMaterial                 = new Material(m_renderer.sharedMaterial);
                    _discoveredMaterial.SetFloat("_DiscoveredProportion", 1f);
                    _discoveredMaterial.SetFloat("_TravelledProportion", 0f);
                    _discoveredMaterial.SetColor("_DiscoveredColor", discoveredColor);
                    _discoveredMaterial.renderQueue = kDiscoveredRenderQueueOffset;
                }
                return _discoveredMaterial;
            }
        }

        private Material ghostMaterial
        {
            get
            {
                if (_ghostMaterial == null)
                {
                    _ghostMaterial                 = new Material(m_renderer.sharedMaterial);
                    _ghostMaterial.SetFloat("_DiscoveredProportion", 1f);
                    _ghostMaterial.SetFloat("_TravelledProportion", 0f);
                    _ghostMaterial.SetColor("_DiscoveredColor", ghostColor);
                    _ghostMaterial.renderQueue = kGhostRenderQueueOffset;
                }
                return _ghostMaterial;
            }
        }

        private Material travelledMaterial
        {
            get
            {
                if (_travelledMaterial == null)
                {
                    _travelledMaterial                 = new Material(m_renderer.sharedMaterial);
                    _travelledMaterial.SetFloat("_DiscoveredProportion", 1f);
                    _travelledMaterial.SetFloat("_TravelledProportion", 1f);
                    _travelledMaterial.SetColor("_DiscoveredColor", discoveredColor);
                    _travelledMaterial.renderQueue = kTravelledRenderQueueOffset;
                }
                return _travelledMaterial;
            }
        }

        private Material projectedLaterMaterial
        {
            get
            {
                if (_projectedLaterMaterial == null)
                {
                    _projectedLaterMaterial                 = new Material(m_renderer.sharedMaterial);
                    _projectedLaterMaterial.SetFloat("_DiscoveredProportion", 1f);
                    _projectedLaterMaterial.SetFloat("_TravelledProportion", 0f);
                    _projectedLaterMaterial.SetColor("_DiscoveredColor", projectedRouteLaterColor);
                    _projectedLaterMaterial.renderQueue = kProjectedLaterRenderQueueOffset;
                }
                return _projectedLaterMaterial;
            }
        }

        private Material projectedNowMaterial
        {
            get
            {
                if (_projectedNowMaterial == null)
                {
                    _projectedNowMaterial                 = new Material(m_meshRenderer.sharedMaterial);
                    _projectedNowMaterial.SetFloat("_DiscoveredProportion", 1f);
                    _projectedNowMaterial.SetFloat("_TravelledProportion", 0f);
                    _projectedNowMaterial.SetColor("_DiscoveredColor", projectedRouteNowColor);
                    _projectedNowMaterial.renderQueue = kProjectedNowRenderQueueOffset;
                }
                return _projectedNowMaterial;
            }
        }

        private Material selectedGhostMaterial
        {
            get
            {
                if (_selectedGhostMaterial == null)
                {
                    _selectedGhostMaterial                 = new Material(m_meshRenderer.sharedMaterial);
                    _selectedGhostMaterial.SetFloat("_DiscoveredProportion", 1f);
                    _selectedGhostMaterial.SetFloat("_TravelledProportion", 0f);
                    _selectedGhostMaterial.SetColor("_DiscoveredColor", selectedGhostColor);
                    _selectedGhostMaterial.renderQueue = kSelectedGhostRenderQueueOffset;
                }
                return _selectedGhostMaterial;
            }
        }

        private Material availableNowMaterial
        {
            get
            {
                if (_availableNowMaterial == null)
                {
                    _availableNowMaterial                 = new Material(m_meshRenderer.sharedMaterial);
                    _availableNowMaterial.SetFloat("_DiscoveredProportion", 1f);
                    _availableNowMaterial.SetFloat("_TravelledProportion", 0f);
                    _availableNowMaterial.SetColor("_DiscoveredColor", availableNowColor);
                    _availableNowMaterial.renderQueue = kAvailableNowRenderQueueOffset;
                }
                return _availableNowMaterial;
            }
        }

        private Material availableLaterMaterial
        {
            get
            {
                if (_availableLaterMaterial == null)
                {
                    _availableLaterMaterial                 = new Material(m_meshRenderer.sharedMaterial);
                    _availableLaterMaterial.SetFloat("_DiscoveredProportion", 1f);
                    _availableLaterMaterial.SetFloat("_TravelledProportion", 0f);
                    _availableLaterMaterial.SetColor("_DiscoveredColor", availableLaterColor);
                    _availableLaterMaterial.renderQueue = kAvailableLaterRenderQueueOffset;
                }
                return _availableLaterMaterial;
            }
        }


        /// <summary>
        /// Static, so they are shared by every Journey and keep the colours of whichever instance
        /// first built each one.
        /// </summary>
        private static Material _undiscoveredMaterial;
        private static Material _discoveredMaterial;
        private static Material _ghostMaterial;
        private static Material _travelledMaterial;
        private static Material _projectedLaterMaterial;
        private static Material _projectedNowMaterial;
        private static Material _selectedGhostMaterial;
        private static Material _availableNowMaterial;
        private static Material _availableLaterMaterial;

        private MeshRenderer m_meshRenderer;
        private Renderer     m_renderer;
        /// <summary>
        /// Non-null only while this instance is in a state with no matching shared material.
        /// </summary>
        private Material     m_customMaterial = null;
    }
}
