/*
 * Generates a small electric scooter model in Unity entirely from code and then drives its lights,
 * charge display and wheel spin. PrepareMeshes builds the materials and meshes once into static
 * fields, so every instance shares them; Create runs it before the constructor, which reads those
 * fields. Geometry is gathered in a Shape that files each triangle under a Finish, and each Finish
 * becomes one submesh. A renderer's material array therefore has to follow the same Finish order.
 * SetState then switches lights, lens and cell materials, and turns both wheels from the
 * headlight, brake, charge and rotation inputs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZalveRel.LootScooter
{
    public sealed class ScooterVisuals
    {
        /// <summary>
        /// The tyre profile in BuildWheel peaks at this radius, so with the axles set at this
        /// height the tyres just touch the model's local y = 0 plane.
        /// </summary>
        public const float WheelRadius=.125f;
        /// <summary>
        /// The chassis, wheel placement and battery display all share these points, so moving one
        /// keeps the parts aligned only if every use is changed together.
        /// </summary>
        static readonly Vector3 FrontAxle=new Vector3(0,WheelRadius,.52f),RearAxle=new Vector3(0,WheelRadius,-.52f),StemTop=new Vector3(0,1.053f,.333f),DisplayPosition=new Vector3(0,1.086f,.294f);
        /// <summary>
        /// The materials array is indexed by (int)Finish. bodyMesh also serves as the flag that
        /// preparation has already run.
        /// </summary>
        static Material[] materials;static Mesh bodyMesh,wheelMesh,headMesh,tailMesh,cellMesh;
        /// <summary>
        /// The order is binding. Frame through Black are submesh indices 0–5 of the chassis and
        /// wheel meshes, and the whole list must match the order of the materials array in
        /// PrepareMeshes.
        /// </summary>
        enum Finish{Frame,Rubber,Enamel,Steel,Brass,Black,HeadOff,HeadOn,TailOff,TailOn,TailBrake,CellOff,CellOn,CellLow}
        sealed class Shape
        {
            readonly List<Vector3>vertices=new List<Vector3>(),normals=new List<Vector3>();readonly List<int>[] triangles;
            /// <summary>
            /// The finish count fixes the submesh count. Adding a triangle with a Finish whose
            /// index is this count or higher throws, which is why Lens can use only Frame, index 0.
            /// </summary>
            public Shape(int finishes){triangles=new List<int>[finishes];for(int i=0;i<finishes;i++)triangles[i]=new List<int>();}
            public Mesh Bake(string name)
            {
                Mesh mesh=new Mesh{name=name};mesh.subMeshCount=triangles.Length;mesh.SetVertices(vertices);mesh.SetNormals(normals);
                // Bounds are skipped for each submesh and computed once after all triangle lists
                // are set.
                for(int i=0;i<triangles.Length;i++)mesh.SetTriangles(triangles[i],i,false);mesh.RecalculateBounds();return mesh;
            }
            /// <summary>
            /// Builds a box whose height runs from one point to the other. For example, from
            /// (0,0,0) to (0,2,0) it builds a box centred at (0,1,0), 2 tall, with the identity
            /// rotation.
            /// </summary>
            public void Beam(Finish finish,Vector3 from,Vector3 to,float width,float depth,float corner)
            {
                Vector3 direction=to-from;Box(finish,(from+to)*.5f,new Vector3(width,direction.magnitude,depth),corner,Quaternion.FromToRotation(Vector3.up,direction));
            }
            public void Box(Finish finish,Vector3 center,Vector3 size,float corner,Quaternion? rotation=null)
            {
                // The bevel is the smaller of half the corner and 29% of the smallest half extent.
                // For the deck frame, half is (.118,.044,.416), so it is min(.0265, .044×.29) =
                // .01276.
                Vector3 half=size*.5f;float bevel=Mathf.Min(corner*.5f,Mathf.Min(half.y,Mathf.Min(half.x,half.z))*.29f);Quaternion orientation=rotation??Quaternion.identity;
                // The bottom and top rings lie on the faces but are pulled in by the bevel. The
                // two plate rings have full width and sit one bevel inside each face, so the bands
                // between them form the chamfers.
                Vector3[] bottom=Outline(center,half,corner,-half.y,bevel,orientation),bottomPlate=Outline(center,half,corner,-half.y+bevel,0,orientation),topPlate=Outline(center,half,corner,half.y-bevel,0,orientation),top=Outline(center,half,corner,half.y,bevel,orientation);
                // Each pass adds the lower chamfer, the straight wall and the upper chamfer for
                // one of the eight edges. The modulo index wraps the last edge back to point 0.
                for(int i=0;i<8;i++)
                {
                    int next=(i+1)%8;
                    Quad(finish,bottom[i],bottomPlate[i],bottomPlate[next],bottom[next]);
                    Quad(finish,bottomPlate[i],topPlate[i],topPlate[next],bottomPlate[next]);
                    Quad(finish,topPlate[i],top[i],top[next],topPlate[next]);
                }
                // Each cap is a fan of six triangles from point 0 covering the octagon. The top
                // fan takes its points in reverse order so that its face points the other way from
                // the bottom.
                for(int i=1;i<7;i++){Triangle(finish,bottom[0],bottom[i],bottom[i+1]);Triangle(finish,top[0],top[i+1],top[i]);}
            }
            static Vector3[] Outline(Vector3 center,Vector3 half,float corner,float y,float bevel,Quaternion orientation)
            {
                // The corner cut is capped at 90% of the smaller inset half extent, so opposite
                // cuts never cross. For a battery cell, x = .005065 and the corner stays at .002.
                float x=half.x-bevel,z=half.z-bevel;corner=Mathf.Min(corner,Mathf.Min(x,z)*.9f);
                // The points run in order around the perimeter, two per side, so neighbouring
                // indices form an edge and the corners come out cut at 45°.
                Vector3[] sharp={new Vector3(-x+corner,y,-z),new Vector3(x-corner,y,-z),new Vector3(x,y,-z+corner),new Vector3(x,y,z-corner),new Vector3(x-corner,y,z),new Vector3(-x+corner,y,z),new Vector3(-x,y,z-corner),new Vector3(-x,y,-z+corner)};
                for(int i=0;i<sharp.Length;i++)sharp[i]=center+orientation*sharp[i];return sharp;
            }
            /// <summary>
            /// Two points on the axis at radius 0 bracket the wall, so Revolve also closes both
            /// ends with cap discs. Differing radii give a cone.
            /// </summary>
            public void Tube(Finish finish,Vector3 from,Vector3 to,float startRadius,float endRadius,int sides)
            {Vector3 axis=to-from;Revolve(finish,from,axis.normalized,sides,Vector2.zero,new Vector2(startRadius,0),new Vector2(endRadius,axis.magnitude),new Vector2(0,axis.magnitude));}
            /// <summary>
            /// Each profile point is a pair (radius, distance along the axis). Each pair of
            /// neighbouring points sweeps one band of quads around the axis.
            /// </summary>
            public void Revolve(Finish finish,Vector3 center,Vector3 axis,int sides,params Vector2[] profile)
            {
                // The axis is also used to step along its own length, so it should be a unit
                // vector. Tube normalizes it, and BuildWheel passes Vector3.right.
                Quaternion rotation=Quaternion.FromToRotation(Vector3.up,axis);
                for(int band=1;band<profile.Length;band++)
                {
                    Vector2 a=profile[band-1],b=profile[band],slope=b-a;
                    for(int side=0;side<sides;side++)
                    {
                        float angle=Mathf.PI*2/sides;
                        Vector3 aRadial=rotation*new Vector3(Mathf.Sin(side*angle),0,Mathf.Cos(side*angle)),bRadial=rotation*new Vector3(Mathf.Sin((side+1)*angle),0,Mathf.Cos((side+1)*angle));
                        Vector3 p0=center+axis*a.y+aRadial*a.x,p1=center+axis*a.y+bRadial*a.x,p2=center+axis*b.y+bRadial*b.x,p3=center+axis*b.y+aRadial*b.x;
                        // The normal is perpendicular to the profile segment. For a Tube start
                        // cap, a = (0,0) and b = (r,0), which gives −axis. For the end cap, slope
                        // = (−r,0), which gives +axis. A straight wall gives a purely radial
                        // normal.
                        Vector3 n0=(aRadial*slope.y-axis*slope.x).normalized,n1=(bRadial*slope.y-axis*slope.x).normalized;
                        // Triangles on a ring of radius 0 would collapse to a line, so they are
                        // left out there. This is how caps end in a single centre point.
                        if(a.x>0)Triangle(finish,p0,p1,p2,n0,n1,n1);
                        if(b.x>0)Triangle(finish,p0,p2,p3,n0,n1,n0);
                    }
                }
            }
            /// <summary>
            /// Sweeps an arc 13 mm thick in ten steps from start to end degrees around the axle.
            /// The enamel guard uses radius .15 and the others .145, so an enamel stripe sits just
            /// outside a black guard on the same axle.
            /// </summary>
            public void Mudguard(Finish finish,Vector3 axle,float start,float end,float width)
            {
                float radius=finish==Finish.Enamel?.15f:.145f;Vector3 half=Vector3.right*(width*.5f);
                for(int i=0;i<10;i++)
                {
                    Vector3 outerA=GuardPoint(axle,Mathf.Lerp(start,end,i/10f),radius),outerB=GuardPoint(axle,Mathf.Lerp(start,end,(i+1)/10f),radius);
                    Vector3 innerA=GuardPoint(axle,Mathf.Lerp(start,end,i/10f),radius-.013f),innerB=GuardPoint(axle,Mathf.Lerp(start,end,(i+1)/10f),radius-.013f);
                    Quad(finish,outerA-half,outerA+half,outerB+half,outerB-half);
                    Quad(finish,innerA+half,innerA-half,innerB-half,innerB+half);
                    Quad(finish,outerA-half,outerB-half,innerB-half,innerA-half);Quad(finish,outerB+half,outerA+half,innerA+half,innerB+half);
                    // Only the first and last segments get end faces, so the strip is closed at
                    // both ends and nowhere in between.
                    if(i==0)Quad(finish,outerA+half,outerA-half,innerA-half,innerA+half);
                    if(i==9)Quad(finish,outerB-half,outerB+half,innerB+half,innerB-half);
                }
            }
            /// <summary>
            /// Angles are measured from +z toward +y. At 0° a point is level in front of the axle,
            /// and at 90° it is at (0, radius, 0) above it.
            /// </summary>
            static Vector3 GuardPoint(Vector3 axle,float angle,float radius)
            {float radians=angle*Mathf.Deg2Rad;return axle+new Vector3(0,Mathf.Sin(radians)*radius,Mathf.Cos(radians)*radius);}
            void Quad(Finish finish,Vector3 a,Vector3 b,Vector3 c,Vector3 d){Triangle(finish,a,b,c);Triangle(finish,a,c,d);}
            void Triangle(Finish finish,Vector3 a,Vector3 b,Vector3 c)
            {
                // The flat normal comes from the winding order, so reversing the point order flips
                // the normal along with the face.
                Vector3 normal=Vector3.Cross(b-a,c-a).normalized;Triangle(finish,a,b,c,normal,normal,normal);
            }
            void Triangle(Finish finish,Vector3 a,Vector3 b,Vector3 c,Vector3 na,Vector3 nb,Vector3 nc)
            {
                // Every triangle gets three new vertices and no vertex is shared, so flat normals
                // stay sharp. The first index is the vertex count before the new vertices are
                // added.
                List<int>indices=triangles[(int)finish];int first=vertices.Count;indices.Add(first);indices.Add(first+1);indices.Add(first+2);
                vertices.Add(a);vertices.Add(b);vertices.Add(c);normals.Add(na);normals.Add(nb);normals.Add(nc);
            }
        }
        public static ScooterVisuals Create(Transform parent){PrepareMeshes();return new ScooterVisuals(parent);}
        /// <summary>
        /// wheelAngle holds the total spin in degrees and is wrapped into [0,360).
        /// </summary>
        readonly Transform frontWheel,rearWheel;readonly Light headlight,taillight;const int BatterySegments=5;readonly MeshRenderer headLens,tailLens;readonly MeshRenderer[]cells=new MeshRenderer[BatterySegments];float wheelAngle;
        ScooterVisuals(Transform parent)
        {
            Transform model=Child(parent,"Loot Scooter model",Vector3.zero);
            // The six finishes are listed in enum order so each material lands on the submesh with
            // the same index.
            Render(model,"Chassis",bodyMesh,Vector3.zero,Finish.Frame,Finish.Rubber,Finish.Enamel,Finish.Steel,Finish.Brass,Finish.Black);
            // The wheel mesh is built around its own origin, so putting its transform at an axle
            // and rotating it about local x spins it in place.
            frontWheel=Render(model,"Front wheel",wheelMesh,FrontAxle,Finish.Frame,Finish.Rubber,Finish.Enamel,Finish.Steel,Finish.Brass,Finish.Black).transform;
            rearWheel=Render(model,"Rear wheel",wheelMesh,RearAxle,Finish.Frame,Finish.Rubber,Finish.Enamel,Finish.Steel,Finish.Brass,Finish.Black).transform;
            // The head block in BuildBody has its front face at z .418, and this lens, centred at
            // .422 and .015 deep, stands partly proud of it.
            Vector3 headPosition=new Vector3(0,.997f,.422f);headLens=Render(model,"Headlight lens",headMesh,headPosition,Finish.HeadOff);
            // Euler(9,0,0) turns the forward direction downward, so the beam points slightly at
            // the ground ahead.
            headlight=Child(model,"Headlight beam",headPosition+Vector3.forward*.016f).gameObject.AddComponent<Light>();headlight.type=LightType.Spot;headlight.color=new Color(.82f,.95f,1);headlight.range=10;headlight.intensity=3.1f;headlight.spotAngle=54;headlight.innerSpotAngle=28;headlight.shadows=LightShadows.None;headlight.transform.localRotation=Quaternion.Euler(9,0,0);
            Vector3 tailPosition=new Vector3(0,.256f,-.594f);tailLens=Render(model,"Tail light lens",tailMesh,tailPosition,Finish.TailOff);
            // The point light sits behind the lens, offset toward −z, so it lights the ground
            // behind the scooter.
            taillight=Child(model,"Tail light",tailPosition-Vector3.forward*.027f).gameObject.AddComponent<Light>();taillight.type=LightType.Point;taillight.color=new Color(1,.13f,.075f);taillight.range=1.25f;taillight.shadows=LightShadows.None;
            // The offsets (i−2)×.016 run from −.032 to +.032, so the five cells are centred on
            // DisplayPosition.
            for(int i=0;i<cells.Length;i++){Vector3 position=DisplayPosition+Vector3.right*((i-2)*.016f);cells[i]=Render(model,"Battery segment",cellMesh,position,Finish.CellOff);}
            // A charge of 0 disarms everything, so the model starts with both lights off and all
            // cells blank.
            SetState(false,false,0,0);
        }
        public void SetState(bool headlight,bool brake,float chargeFraction,float wheelDegreesDelta)
        {
            // A zero or negative charge overrides both switches.
            bool armed=chargeFraction>0,beam=armed&&headlight,sharpBrake=armed&&brake;
            // The tail light runs dim at .55 whenever the beam is on and brightens to 1.8 while
            // braking.
            this.headlight.enabled=beam;taillight.enabled=beam||sharpBrake;taillight.intensity=sharpBrake?1.8f:.55f;
            // Brake takes priority over the running light.
            SetMaterial(headLens,beam?Finish.HeadOn:Finish.HeadOff);SetMaterial(tailLens,sharpBrake?Finish.TailBrake:beam?Finish.TailOn:Finish.TailOff);
            // Rounding up means any positive charge lights at least one cell. 0.01 gives 1 cell in
            // amber, 0.21 gives ceil(1.05) = 2 cells in the charged finish, and values above 1
            // clamp to 5.
            int lit=Mathf.CeilToInt(Mathf.Clamp01(chargeFraction)*BatterySegments);Finish litFinish=lit==1?Finish.CellLow:Finish.CellOn;
            for(int i=0;i<cells.Length;i++)SetMaterial(cells[i],i<lit?litFinish:Finish.CellOff);
            // Both wheels share one angle. A zero delta leaves their rotations untouched.
            if(wheelDegreesDelta!=0){wheelAngle=Mathf.Repeat(wheelAngle+wheelDegreesDelta,360);Quaternion turn=Quaternion.AngleAxis(wheelAngle,Vector3.right);frontWheel.localRotation=turn;rearWheel.localRotation=turn;}
        }
        /// <summary>
        /// Assigns the material only when it has changed.
        /// </summary>
        static void SetMaterial(MeshRenderer renderer,Finish finish){Material material=materials[(int)finish];if(renderer.sharedMaterial!=material)renderer.sharedMaterial=material;}
        static Transform Child(Transform parent,string name,Vector3 position)
        {GameObject child=new GameObject(name){layer=parent.gameObject.layer};child.transform.SetParent(parent,false);child.transform.localPosition=position;return child.transform;}
        static MeshRenderer Render(Transform parent,string name,Mesh mesh,Vector3 position,params Finish[] finishes)
        {
            GameObject renderObject=Child(parent,name,position).gameObject;renderObject.AddComponent<MeshFilter>().sharedMesh=mesh;MeshRenderer renderer=renderObject.AddComponent<MeshRenderer>();
            // Renderers with a single finish (the lenses and cells) also cast no shadows.
            // Renderers with several finishes take materials in the order given, which must match
            // the submesh order.
            if(finishes.Length==1){renderer.sharedMaterial=materials[(int)finishes[0]];renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;}
            else{Material[]painted=new Material[finishes.Length];for(int i=0;i<finishes.Length;i++)painted[i]=materials[(int)finishes[i]];renderer.sharedMaterials=painted;}
            return renderer;
        }
        static void PrepareMeshes()
        {
            // Materials are built before bodyMesh is set, so this check holds only after a full
            // preparation.
            if(bodyMesh!=null)return;
            Shader shader=Shader.Find("Standard")??Shader.Find("Universal Render Pipeline/Lit")??Shader.Find("Diffuse");
            // The entries must stay in Finish enum order, because (int)Finish indexes this array.
            materials=new[]{
                Paint(shader,"Graphite housing",44,53,59,.28f,.36f),Paint(shader,"Textured rubber",21,27,28,0,.12f),Paint(shader,"Petrol enamel",38,134,124,.17f,.39f),
                Paint(shader,"Cast alloy",151,164,169,.49f,.47f),Paint(shader,"Ochre hardware",218,153,61,.2f,.33f),Paint(shader,"Black anodizing",35,43,45,.36f,.34f),
                Paint(shader,"Dark headlight",139,177,177,0,.63f),Paint(shader,"Lit headlight",177,234,242,0,.66f,4),Paint(shader,"Dark tail light",92,22,22,0,.61f),
                Paint(shader,"Running tail light",223,40,27,0,.59f,1.5f),Paint(shader,"Brake light",255,82,56,0,.59f,3.8f),Paint(shader,"Blank charge segment",38,64,58,0,.42f),
                Paint(shader,"Charged segment",45,241,169,0,.52f,2.4f),Paint(shader,"Low charge segment",250,162,46,0,.52f,2.5f)};
            // The lens and cell meshes have a single submesh tagged Frame. Their look comes only
            // from the material their renderer is given.
            bodyMesh=BuildBody();wheelMesh=BuildWheel();headMesh=Lens("Scooter headlight lens",new Vector3(.071f,.033f,.015f),.01f);tailMesh=Lens("Scooter tail lens",new Vector3(.074f,.020f,.012f),.006f);cellMesh=Lens("Scooter battery segment",new Vector3(.011f,.003f,.016f),.002f);
        }
        static Material Paint(Shader shader,string name,byte red,byte green,byte blue,float metal,float gloss,float emission=0)
        {
            Material material=new Material(shader){name=name,enableInstancing=true};Color colour=new Color32(red,green,blue,255);material.color=colour;
            // Smoothness is set under both the Standard shader's property name and URP Lit's, so
            // it applies whichever shader was found.
            material.SetFloat("_Metallic",metal);material.SetFloat("_Glossiness",gloss);material.SetFloat("_Smoothness",gloss);
            // Scaling the colour above 1 makes the emission glow brighter than the surface colour,
            // for example ×4 for the lit headlight.
            if(emission>0){material.EnableKeyword("_EMISSION");material.SetColor("_EmissionColor",colour*emission);}return material;
        }
        static Mesh Lens(string name,Vector3 size,float corner){Shape shape=new Shape(1);shape.Box(Finish.Frame,Vector3.zero,size,corner);return shape.Bake(name);}
        static Mesh BuildBody()
        {
            Shape shape=new Shape(6);
            shape.Box(Finish.Frame,new Vector3(0,.175f,-.051f),new Vector3(.236f,.088f,.832f),.053f);
            shape.Box(Finish.Enamel,new Vector3(0,.190f,-.051f),new Vector3(.244f,.041f,.820f),.052f);
            shape.Box(Finish.Black,new Vector3(0,.145f,-.049f),new Vector3(.202f,.038f,.722f),.042f);
            shape.Box(Finish.Rubber,new Vector3(0,.219f,-.081f),new Vector3(.210f,.021f,.645f),.040f);
            // Twelve pairs of angled ribs form chevron grip marks on the deck, with z running from
            // −.359 to .169 in steps of .048.
            for(int i=0;i<12;i++)
            {
                float z=-.359f+i*.048f;
                shape.Box(Finish.Frame,new Vector3(-.040f,.231f,z),new Vector3(.061f,.005f,.011f),.002f,Quaternion.Euler(0,-19,0));
                shape.Box(Finish.Frame,new Vector3(.040f,.231f,z),new Vector3(.061f,.005f,.011f),.002f,Quaternion.Euler(0,19,0));
            }
            // The loop runs with side at −1 and then +1, mirroring each left and right part across
            // x = 0.
            for(int side=-1;side<=1;side+=2)
            {
                shape.Box(Finish.Brass,new Vector3(side*.121f,.195f,.219f),new Vector3(.004f,.018f,.162f),.002f);
                shape.Box(Finish.Black,new Vector3(side*.123f,.193f,-.241f),new Vector3(.005f,.023f,.190f),.002f);
                for(int i=0;i<6;i++)shape.Box(Finish.Steel,new Vector3(side*.126f,.193f,-.305f+i*.025f),new Vector3(.004f,.012f,.006f),.001f,Quaternion.Euler(-24,0,0));
                shape.Tube(Finish.Frame,new Vector3(side*.084f,.175f,-.352f),new Vector3(side*.063f,.132f,-.523f),.024f,.019f,8);
                shape.Tube(Finish.Frame,new Vector3(side*.058f,.134f,.522f),new Vector3(side*.052f,.333f,.446f),.024f,.023f,10);
                shape.Tube(Finish.Steel,new Vector3(side*.052f,.302f,.457f),new Vector3(side*.046f,.407f,.427f),.014f,.014f,10);
                shape.Tube(Finish.Brass,new Vector3(side*.052f,.302f,.457f),new Vector3(side*.051f,.323f,.452f),.022f,.022f,10);
                shape.Tube(Finish.Frame,StemTop,new Vector3(side*.113f,1.060f,.334f),.017f,.014f,10);
                shape.Tube(Finish.Frame,new Vector3(side*.113f,1.060f,.334f),new Vector3(side*.249f,1.067f,.302f),.014f,.014f,10);
                Vector3 gripStart=new Vector3(side*.147f,1.061f,.326f),gripEnd=new Vector3(side*.256f,1.068f,.300f),gripMid=Vector3.Lerp(gripStart,gripEnd,.86f);
                shape.Tube(Finish.Rubber,gripStart,gripMid,.0215f,.020f,12);shape.Tube(Finish.Enamel,gripMid,gripEnd,.0214f,.0214f,12);
                // Four thin rings sit at 1/6 through 4/6 of the grip, each spanning ±.017 of its
                // length.
                for(int i=1;i<5;i++){float t=i/6f;shape.Tube(Finish.Frame,Vector3.Lerp(gripStart,gripEnd,t-.017f),Vector3.Lerp(gripStart,gripEnd,t+.017f),.022f,.022f,12);}
            }
            shape.Beam(Finish.Enamel,new Vector3(0,.191f,.280f),new Vector3(0,.425f,.436f),.127f,.111f,.021f);
            shape.Beam(Finish.Frame,new Vector3(0,.370f,.451f),StemTop,.068f,.067f,.013f);
            shape.Beam(Finish.Enamel,new Vector3(0,.474f,.441f),new Vector3(0,.918f,.364f),.071f,.052f,.012f);
            shape.Beam(Finish.Black,new Vector3(0,.524f,.407f),new Vector3(0,.816f,.355f),.042f,.016f,.005f);
            shape.Beam(Finish.Steel,new Vector3(0,.535f,.403f),new Vector3(0,.799f,.356f),.011f,.008f,.003f);
            shape.Beam(Finish.Brass,new Vector3(0,.446f,.442f),new Vector3(0,.473f,.437f),.070f,.071f,.013f);
            shape.Box(Finish.Frame,new Vector3(0,.997f,.392f),new Vector3(.096f,.054f,.052f),.015f);
            shape.Box(Finish.Frame,new Vector3(0,1.063f,.299f),new Vector3(.102f,.036f,.071f),.012f);
            shape.Box(Finish.Black,new Vector3(0,1.080f,.293f),new Vector3(.085f,.006f,.030f),.006f);
            shape.Box(Finish.Brass,new Vector3(.123f,1.055f,.301f),new Vector3(.033f,.025f,.043f),.007f);shape.Box(Finish.Steel,new Vector3(-.124f,1.054f,.355f),new Vector3(.048f,.012f,.049f),.005f);
            shape.Tube(Finish.Steel,new Vector3(-.125f,1.057f,.370f),new Vector3(-.231f,1.043f,.364f),.009f,.007f,8);
            // These points trace a cable route from the handlebar down the stem. Each neighbouring
            // pair becomes one short rubber tube.
            Vector3[] damper={new Vector3(-.127f,1.043f,.366f),new Vector3(-.120f,1.003f,.402f),new Vector3(-.087f,.953f,.432f),new Vector3(-.054f,.856f,.416f),
                new Vector3(-.046f,.644f,.449f),new Vector3(-.060f,.404f,.488f),new Vector3(-.066f,.267f,.498f)};
            for(int i=1;i<damper.Length;i++)shape.Tube(Finish.Rubber,damper[i-1],damper[i],.0055f,.0055f,7);
            shape.Box(Finish.Brass,new Vector3(-.065f,.194f,.504f),new Vector3(.027f,.047f,.044f),.005f);
            // The arcs run in degrees from forward through overhead toward the rear, using the
            // convention in GuardPoint.
            shape.Mudguard(Finish.Black,RearAxle,34,151,.090f);shape.Mudguard(Finish.Enamel,RearAxle,61,143,.081f);shape.Mudguard(Finish.Black,FrontAxle,32,143,.080f);
            shape.Box(Finish.Frame,new Vector3(0,.256f,-.583f),new Vector3(.089f,.029f,.024f),.007f);
            shape.Box(Finish.Brass,new Vector3(0,.234f,-.572f),new Vector3(.057f,.008f,.029f),.004f);
            return shape.Bake("Loot Scooter chassis");
        }
        static Mesh BuildWheel()
        {
            Shape shape=new Shape(6);
            // The tyre profile is symmetric about x = 0 with its widest point at WheelRadius. Both
            // ends stop at radius .072, so the sides stay open with no cap discs.
            shape.Revolve(Finish.Rubber,Vector3.zero,Vector3.right,24,new Vector2(.072f,-.031f),new Vector2(.096f,-.037f),new Vector2(.115f,-.031f),new Vector2(.123f,-.017f),new Vector2(WheelRadius,0),new Vector2(.123f,.017f),new Vector2(.115f,.031f),new Vector2(.096f,.037f),new Vector2(.072f,.031f));
            // Repeating the first point closes the profile, so the rim comes out as a sealed
            // hollow ring.
            shape.Revolve(Finish.Steel,Vector3.zero,Vector3.right,24,new Vector2(.061f,-.031f),new Vector2(.073f,-.033f),new Vector2(.077f,-.025f),new Vector2(.077f,.025f),new Vector2(.073f,.033f),new Vector2(.061f,.031f),new Vector2(.061f,-.031f));
            shape.Tube(Finish.Black,Vector3.left*.045f,Vector3.right*.045f,.025f,.025f,16);
            shape.Tube(Finish.Brass,Vector3.left*.058f,Vector3.left*.044f,.015f,.019f,8);
            shape.Tube(Finish.Brass,Vector3.right*.045f,Vector3.right*.059f,.019f,.015f,8);
            // Six spokes at 60° steps are each moved out .046 and rotated by the same angle, so
            // they all point radially.
            for(int i=0;i<6;i++){Quaternion angle=Quaternion.AngleAxis(i*60,Vector3.right);shape.Box(Finish.Enamel,angle*new Vector3(0,.046f,0),new Vector3(.035f,.045f,.018f),.004f,angle);}
            shape.Revolve(Finish.Steel,new Vector3(-.04f,0,0),Vector3.right,24,new Vector2(.046f,-.003f),new Vector2(.061f,-.003f),new Vector2(.061f,.003f),new Vector2(.046f,.003f),new Vector2(.046f,-.003f));
            // Twenty tread blocks sit 18° apart at radius .124. Each is twisted 24° about its
            // local y axis, so the blocks lie on the tyre at an angle.
            for(int i=0;i<20;i++){Quaternion angle=Quaternion.AngleAxis(i*18,Vector3.right);shape.Box(Finish.Rubber,angle*new Vector3(0,.124f,0),new Vector3(.046f,.003f,.009f),.002f,angle*Quaternion.Euler(0,24,0));}
            return shape.Bake("Loot Scooter wheel");
        }
    }
}
