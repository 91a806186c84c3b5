/*
 * Tests how Option saves and loads one field of an IOptionSet in the current user's registry.
 * Plain values are stored as text under the application key, named by type and member. Secret
 * values are stored sealed under a hashed name in a separate key, which SecretKey finds. Loading
 * corrupt data resets the field to its default and deletes the stored value. Options registers,
 * loads and saves whole sets.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.Win32;
using DalteNex.GuiUtil;
using DalteNex.Util;
using Xunit;

namespace DalteNex.Tests.GuiUtil
{
    public class OptionTests
    {
        /// <summary>
        /// The defaults (Count 3, Password "none") are the values that loading corrupt data is
        /// expected to restore; the Secret attribute marks Password for sealed storage.
        /// </summary>
        public class SampleSet : IOptionSet
        {
            public int Count = 3;
            public StringCollection Names = new StringCollection();
            public StringHash Table = new StringHash();
            [Secret] public string Password = "none";
        }

        // Mono's registry invalidates every open handle to a key when any other handle to the same
        // key is closed, so these handles, like Option's own, are opened once and never closed.
        private static readonly RegistryKey App = Registry.CurrentUser.CreateSubKey(@"Software\PriraTro, LLC\" + Product.Current.Name);
        /// <summary>
        /// Cached once it is found; SecretKey searches only while it is still null.
        /// </summary>
        private static RegistryKey secretKey;

        // The key that holds the value stored under the hashed name of a saved secret option.
        private static RegistryKey SecretKey(Option option)
        {
            // The value name is the MD5 hash of the option's full name, written as a GUID string.
            string name = Parse.FromGuid(Hashing.MD5(option.FullName));
            if (secretKey == null)
            {
                RegistryKey policies = Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft");
                // Looks under each policies subkey for a value with that name and keeps the key
                // that holds it.
                foreach (string sub in policies.GetSubKeyNames())
                {
                    RegistryKey key = policies.OpenSubKey(sub, true);
                    if (key.GetValue(name) != null)
                        secretKey = key;
                }
            }
            return secretKey;
        }

        [Fact]
        public void SavedValuesLoadBackAndSecretsAreSealed()
        {
            SampleSet saved = new SampleSet();
            saved.Count = 42;
            saved.Names.AddRange(new string[] { "a", "b c" });
            saved.Table["x"] = "1";
            saved.Password = "hunter2";
            // Each member is saved through its own Option bound to the saved instance.
            foreach (string member in new string[] { "Count", "Names", "Table", "Password" })
                new Option(member, null, saved, member).Save();

            // A fresh set still holds its defaults, so the loaded values can only have come from
            // the registry.
            SampleSet loaded = new SampleSet();
            Option secret = null;
            foreach (string member in new string[] { "Count", "Names", "Table", "Password" })
            {
                Option option = new Option(member, null, loaded, member);
                option.Load();
                if (member == "Password")
                    secret = option;
            }

            Assert.Equal(42, loaded.Count);
            Assert.Equal(new string[] { "a", "b c" }, loaded.Names.Cast<string>());
            Assert.Equal("1", loaded.Table["x"]);
            Assert.Equal("hunter2", loaded.Password);
            // Plain values are stored as text under the type's full name, a dot and the member
            // name.
            Assert.Equal("42", App.GetValue(typeof(SampleSet).FullName + ".Count"));
            // The secret must not be stored under its plain name.
            Assert.Null(App.GetValue(secret.FullName));
            string sealedText = (string)SecretKey(secret).GetValue(Parse.FromGuid(Hashing.MD5(secret.FullName)));
            // The sealed text must not contain the plain value.
            Assert.DoesNotContain("hunter2", sealedText);
        }

        [Fact]
        public void CorruptStoredValuesFallBackToDefaultAndAreDeleted()
        {
            SampleSet set = new SampleSet();
            Option count = new Option("Count", null, set, "Count");
            Option secret = new Option("Password", null, set, "Password");
            set.Password = "hunter2";
            secret.Save();
            string name = Parse.FromGuid(Hashing.MD5(secret.FullName));
            string sealedText = (string)SecretKey(secret).GetValue(name);
            // Changing one nibble letter breaks the envelope's hash.
            SecretKey(secret).SetValue(name, sealedText.Substring(0, sealedText.Length - 1) + (sealedText.EndsWith("Y") ? "F" : "Y"));
            // Not a number, so Count cannot be read back.
            App.SetValue(count.FullName, "not a number");

            // Set to 7 before loading to show that a failed load restores the default 3 rather
            // than keeping the current value.
            set.Count = 7;
            count.Load();
            secret.Load();

            Assert.Equal(3, set.Count);
            Assert.Equal("none", set.Password);
            // Both corrupt stored values must have been deleted.
            Assert.Null(App.GetValue(count.FullName));
            Assert.Null(SecretKey(secret).GetValue(name));
        }

        [Fact]
        public void OptionsLoadRegistersAndSavesUserOptionSets()
        {
            string widthsName = typeof(SmartFormOptions).FullName + ".SavedWidths";
            // A program loads the option sets once, at its start (Main.Init, which other tests run).
            if (!Options.Loaded)
            {
                StringHash stored = new StringHash();
                stored["Form1"] = "500";
                App.SetValue(widthsName, stored.ToSerializableString());
                Options.Load();
                Assert.Equal("500", ((SmartFormOptions)Options.GetOptionSet(typeof(SmartFormOptions))).SavedWidths["Form1"]);
            }
            SmartFormOptions set = (SmartFormOptions)Options.GetOptionSet(typeof(SmartFormOptions));
            // The SmartFormOptions set is expected to hold six options.
            Assert.Equal(6, Options.GetOptionsInSet(set).Count);

            set.SavedWidths["Form1"] = "640";
            // Save writes every registered set, including this changed width, back to the
            // registry.
            Options.Save();
            Assert.Equal("640", StringHash.FromSerializableString((string)App.GetValue(widthsName))["Form1"]);
        }
    }
}
