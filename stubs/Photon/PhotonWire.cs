// Stand-in for Photon's wire protocol (the client half): frames between the PUN stand-in and the relay in
// stubs/Servers/Photon/PhotonRelay.cs, which writes the same op codes again. A frame is an int32 length and a
// payload whose first byte is the op code. RPC arguments and room property values are typed values encoded here,
// so that string, int, bool, float, byte[], int[], string[], Hashtable … cross intact; the relay keeps them opaque.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Realtime
{
    internal static class PhotonWire
    {
        // client -> relay
        public const byte OpHello = 1, OpCreate = 2, OpJoin = 3, OpLeave = 4, OpSetProps = 5, OpRpc = 6, OpRemoveBuffered = 7,
            OpSetMaster = 8, OpRoomFlags = 9;
        // relay -> client
        public const byte EvWelcome = 101, EvJoined = 102, EvOpFailed = 103, EvLeft = 104, EvPlayerJoined = 105,
            EvPlayerLeft = 106, EvMaster = 107, EvProps = 108, EvRpc = 109, EvRoomFlags = 110;
        // RPC delivery modes
        public const byte ToOthers = 0, ToAll = 1, ToMaster = 2, ToActor = 3;

        public static byte[] Frame(Action<BinaryWriter> write)
        {
            var body = new MemoryStream();
            var w = new BinaryWriter(body, Encoding.UTF8);
            body.Write(new byte[4], 0, 4);
            write(w);
            w.Flush();
            byte[] frame = body.ToArray();
            BitConverter.GetBytes(frame.Length - 4).CopyTo(frame, 0);
            return frame;
        }

        public static void WriteOptions(BinaryWriter w, RoomOptions o)
        {
            o = o ?? new RoomOptions();
            w.Write(o.MaxPlayers); w.Write(o.PlayerTtl); w.Write(o.EmptyRoomTtl); w.Write(o.IsOpen); w.Write(o.IsVisible);
            w.Write(o.PublishUserId); w.Write(o.CleanupCacheOnLeave);
            WriteProps(w, o.CustomRoomProperties);
        }

        // Custom properties travel with string keys (as in PUN, other keys are dropped), each value encoded alone.
        public static void WriteProps(BinaryWriter w, Hashtable props)
        {
            var keys = new List<string>();
            if (props != null) foreach (object key in props.Keys) if (key is string s) keys.Add(s);
            w.Write(keys.Count);
            foreach (string key in keys)
            {
                byte[] value = Encode(props[key]);
                w.Write(key); w.Write(value.Length); w.Write(value);
            }
        }

        public static Hashtable ReadProps(BinaryReader r)
        {
            var props = new Hashtable();
            int n = r.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                string key = r.ReadString();
                props[key] = Decode(r.ReadBytes(r.ReadInt32()));
            }
            return props;
        }

        public static byte[] Encode(object value)
        {
            var body = new MemoryStream();
            var w = new BinaryWriter(body, Encoding.UTF8);
            WriteValue(w, value);
            w.Flush();
            return body.ToArray();
        }

        public static object Decode(byte[] bytes) => ReadValue(new BinaryReader(new MemoryStream(bytes), Encoding.UTF8));

        public static byte[] EncodeArgs(object[] args)
        {
            return Encode(args ?? new object[0]);
        }

        public static object[] DecodeArgs(byte[] bytes) => (object[])Decode(bytes);

        const byte TNull = 0, TBool = 1, TByte = 2, TShort = 3, TInt = 4, TLong = 5, TFloat = 6, TDouble = 7, TString = 8,
            TBytes = 9, TInts = 10, TLongs = 11, TFloats = 12, TDoubles = 13, TBools = 14, TStrings = 15, TObjects = 16,
            THashtable = 17, TDictionary = 18;

        static void WriteValue(BinaryWriter w, object v)
        {
            switch (v)
            {
                case null: w.Write(TNull); break;
                case bool b: w.Write(TBool); w.Write(b); break;
                case byte b: w.Write(TByte); w.Write(b); break;
                case short s: w.Write(TShort); w.Write(s); break;
                case int i: w.Write(TInt); w.Write(i); break;
                case long l: w.Write(TLong); w.Write(l); break;
                case float f: w.Write(TFloat); w.Write(f); break;
                case double d: w.Write(TDouble); w.Write(d); break;
                case string s: w.Write(TString); w.Write(s); break;
                case byte[] a: w.Write(TBytes); w.Write(a.Length); w.Write(a); break;
                case int[] a: w.Write(TInts); w.Write(a.Length); foreach (int x in a) w.Write(x); break;
                case long[] a: w.Write(TLongs); w.Write(a.Length); foreach (long x in a) w.Write(x); break;
                case float[] a: w.Write(TFloats); w.Write(a.Length); foreach (float x in a) w.Write(x); break;
                case double[] a: w.Write(TDoubles); w.Write(a.Length); foreach (double x in a) w.Write(x); break;
                case bool[] a: w.Write(TBools); w.Write(a.Length); foreach (bool x in a) w.Write(x); break;
                case string[] a:
                    w.Write(TStrings); w.Write(a.Length);
                    foreach (string x in a) { w.Write(x != null); if (x != null) w.Write(x); }
                    break;
                case object[] a: w.Write(TObjects); w.Write(a.Length); foreach (object x in a) WriteValue(w, x); break;
                case Hashtable h:
                    w.Write(THashtable); w.Write(h.Count);
                    foreach (KeyValuePair<object, object> kv in h) { WriteValue(w, kv.Key); WriteValue(w, kv.Value); }
                    break;
                case IDictionary d:
                    w.Write(TDictionary); w.Write(d.Count);
                    foreach (DictionaryEntry kv in d) { WriteValue(w, kv.Key); WriteValue(w, kv.Value); }
                    break;
                default:
                    // Only the types listed above can be encoded, so a Vector2, Vector3,
                    // Quaternion or Player argument throws here. PUN registers those four as
                    // custom types and can send them.
                    throw new ArgumentException("Photon cannot serialize a value of type " + v.GetType().FullName);
            }
        }

        static object ReadValue(BinaryReader r)
        {
            byte t = r.ReadByte();
            int n;
            switch (t)
            {
                case TNull: return null;
                case TBool: return r.ReadBoolean();
                case TByte: return r.ReadByte();
                case TShort: return r.ReadInt16();
                case TInt: return r.ReadInt32();
                case TLong: return r.ReadInt64();
                case TFloat: return r.ReadSingle();
                case TDouble: return r.ReadDouble();
                case TString: return r.ReadString();
                case TBytes: return r.ReadBytes(r.ReadInt32());
                case TInts: { n = r.ReadInt32(); var a = new int[n]; for (int i = 0; i < n; i++) a[i] = r.ReadInt32(); return a; }
                case TLongs: { n = r.ReadInt32(); var a = new long[n]; for (int i = 0; i < n; i++) a[i] = r.ReadInt64(); return a; }
                case TFloats: { n = r.ReadInt32(); var a = new float[n]; for (int i = 0; i < n; i++) a[i] = r.ReadSingle(); return a; }
                case TDoubles: { n = r.ReadInt32(); var a = new double[n]; for (int i = 0; i < n; i++) a[i] = r.ReadDouble(); return a; }
                case TBools: { n = r.ReadInt32(); var a = new bool[n]; for (int i = 0; i < n; i++) a[i] = r.ReadBoolean(); return a; }
                case TStrings: { n = r.ReadInt32(); var a = new string[n]; for (int i = 0; i < n; i++) a[i] = r.ReadBoolean() ? r.ReadString() : null; return a; }
                case TObjects: { n = r.ReadInt32(); var a = new object[n]; for (int i = 0; i < n; i++) a[i] = ReadValue(r); return a; }
                case THashtable:
                {
                    n = r.ReadInt32();
                    var h = new Hashtable();
                    for (int i = 0; i < n; i++) { object k = ReadValue(r); h[k] = ReadValue(r); }
                    return h;
                }
                case TDictionary:
                {
                    n = r.ReadInt32();
                    // A dictionary always comes back as Dictionary<object, object>, whatever its
                    // key and value types were when it was written. Photon's own serializer keeps
                    // typed dictionaries such as Dictionary<string, int> as they were.
                    var d = new Dictionary<object, object>();
                    for (int i = 0; i < n; i++) { object k = ReadValue(r); d[k] = ReadValue(r); }
                    return d;
                }
                default: throw new InvalidDataException("Unknown Photon value type " + t);
            }
        }
    }
}
