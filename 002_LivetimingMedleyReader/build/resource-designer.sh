#!/usr/bin/env bash
# Compiles the app's resources with Debian's aapt (against android-framework-res) and writes their ids as
# the Resource class (const int), the way the Android build does. As there, file names may hold capitals:
# aapt gets them lower-cased and the Resource class keeps the file's own name.
# usage: resource-designer.sh RESOURCES_DIR OUT_DIR
set -euo pipefail
res=$1 out=$2
rm -rf "$out/res" && mkdir -p "$out/res"
: > "$out/names.txt"
for dir in "$res"/*/; do
  kind=$(basename "$dir")
  mkdir -p "$out/res/$kind"
  for file in "$dir"*; do
    name=$(basename "$file")
    lower=$(printf '%s' "$name" | tr 'A-Z' 'a-z')
    cp "$file" "$out/res/$kind/$lower"
    [ "$name" = "$lower" ] || printf '%s %s\n' "${lower%%.*}" "${name%%.*}" >> "$out/names.txt"
  done
done
aapt package -f -m -J "$out" -M "$res/AndroidManifest.xml" -S "$out/res" -I /usr/share/android-framework-res/framework-res.apk --output-text-symbols "$out"
# R.txt lines: "int TYPE NAME 0xVALUE"; styleable arrays are not used by the app.
awk 'BEGIN {
       split("anim:Animation animator:Animator array:Array attr:Attribute color:Color dimen:Dimension drawable:Drawable id:Id layout:Layout menu:Menu mipmap:Mipmap string:String style:Style xml:Xml", pairs, " ")
       for (i in pairs) { split(pairs[i], kv, ":"); map[kv[1]] = kv[2] }
       print "// Generated from the app'\''s resources by build/resource-designer.sh; do not edit."
       print "namespace LivetimingMedleyReader.Droid"
       print "{"
       print "    public partial class Resource"
       print "    {"
     }
     FNR == NR { original[$1] = $2; next }
     $1 == "int" && ($2 in map) {
       if ($2 != current) {
         if (current != "") print "        }"
         print "        public static class " map[$2]
         print "        {"
         current = $2
       }
       printf "            public const int %s = %s;\n", ($3 in original ? original[$3] : $3), $4
     }
     END { if (current != "") print "        }"; print "    }"; print "}" }' "$out/names.txt" "$out/R.txt" > "$out/Resource.designer.cs"
