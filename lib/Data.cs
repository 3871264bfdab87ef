/*
 * Keeps data on the backend and in the browser. Sql posts get, store, remove and stamp requests to
 * /data and remembers, per partition, the stamp each read returned; BrowserUser keeps the
 * visitor's record in localStorage and fetches session and location JSON. Each method ending in Aw
 * is an Await step that sets aw.Result where it has one and calls aw.Done from the response
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Serialization;
using jQueryApi;

namespace SudoNsb {
    public static class Sql {
        // The backend keeps each partition's rows; every store or remove bumps the partition's stamp
        private static readonly Dictionary<string, int> Stamps = new Dictionary<string, int>();

        public static void GetDataAw(Await aw, string partition, string row) {
            Call("get", partition, row, null, answer => {
                // DataChangedAw compares against this stamp, and stores do not update it, so a
                // store from this page also counts as a change until the next read.
                Stamps[partition] = (int)answer["stamp"];
                aw.Result = answer["data"];
                aw.Done();
            });
        }

        public static void StoreDataAw(Await aw, string partition, string row, object data) {
            Call("store", partition, row, data, answer => aw.Done());
        }

        public static void RemoveDataAw(Await aw, string partition, string row) {
            Call("remove", partition, row, null, answer => aw.Done());
        }

        // Result is true when the partition changed since this page last read it
        public static void DataChangedAw(Await aw, string partition, string row) {
            Call("stamp", partition, row, null, answer => {
                // Before any read of the partition there is no stored stamp; in the emitted
                // JavaScript that is undefined, so the result is true.
                aw.Result = (int)answer["stamp"] != Stamps[partition];
                aw.Done();
            });
        }

        private static void Call(string op, string partition, string row, object data, Action<Dictionary> answered) {
            jQuery.Post("/data", new Dictionary("op", op, "partition", partition, "row", row, "data", Json.Stringify(data)), answered);
        }
    }

    public static class BrowserUser {
        private const string StoreKey = "SudoNsb.BrowserUser";
        /// <summary>
        /// When nothing is stored, getItem gives null and JSON.parse(null) gives null, which the
        /// static constructor below replaces.
        /// </summary>
        public static UserData Data = (UserData)Json.Parse((string)Script.Literal("localStorage.getItem({0})", StoreKey));
        public static SessionData Session = new SessionData();

        /// <summary>
        /// ssc appends the static constructor after the static field initialisers, so Data has
        /// already been read from localStorage here.
        /// </summary>
        static BrowserUser() {
            if (Data == null) {
                Data = new UserData { id = Snsb.NewId };
                Save();
            }
        }

        public static void Save() {
            Script.Literal("localStorage.setItem({0}, {1})", StoreKey, Json.Stringify(Data));
        }

        public static void WaitSessionLockAw(Await aw) {
            jQuery.GetJson("/session".AddPair("uid", Data.id), res => {
                Session = (SessionData)res;
                aw.Done();
            });
        }

        // Fills Data.geoInfo and leaves aw.Result alone
        public static void GetGeoInfoAw(Await aw) {
            jQuery.GetJson("/geo", res => {
                Data.geoInfo = (GeoInfo)res;
                aw.Done();
            });
        }
    }

    public sealed class UserData {
        public string id;
        public GeoInfo geoInfo;
    }

    public sealed class SessionData {
        public bool admin;
    }

    public sealed class GeoInfo {
        public string ip, country_code, region_name, city, zipcode;
    }

    public abstract class PingItems {
    }
}
