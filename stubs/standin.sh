#!/usr/bin/env bash
# Stand-in for the hosts this machine lacks: Windows' registry (in Mono's file store), installed
# AutoCAD, AutoCAD LT and BricsCAD releases with their user folders, and the installer's payload.
# Usage: stubs/standin.sh FOLDER   (writes only into FOLDER; run the program with HOME=FOLDER and
# MONO_REGISTRY_PATH=FOLDER/machine).
set -e
[ $# -eq 1 ] || { echo "usage: $0 FOLDER" >&2; exit 2; }
mkdir -p "$1"
root=$(cd "$1" && pwd)
hkcu=$root/.mono/registry/CurrentUser/software
hklm=$root/machine/LocalMachine/software

# reg KEYDIR NAME=VALUE...: writes the values of one key as Mono's values.xml.
reg()
{
    mkdir -p "$1"
    local dir=$1 pair
    shift
    {
        echo "<values>"
        for pair in "$@"
        do
            echo "<value name=\"${pair%%=*}\" type=\"string\">${pair#*=}</value>"
        done
        echo "</values>"
    } > "$dir/values.xml"
}

# file PATH: writes standard input to PATH, making its folder.
file()
{
    mkdir -p "$(dirname "$1")"
    cat > "$1"
}

# atc NAME: an AutoCAD catalog holding one palette.
atc()
{
    cat <<XML
<?xml version="1.0" encoding="utf-8"?>
<Catalog>
  <Palettes>
    <Palette>
      <Properties>
        <ItemName>$1</ItemName>
      </Properties>
    </Palette>
  </Palettes>
</Catalog>
XML
}

# btc NAME: a BricsCAD catalog holding one palette.
btc()
{
    cat <<XML
<?xml version="1.0" encoding="utf-8"?>
<Catalog>
  <Palettes>
    <Palette>
      <ItemName>$1</ItemName>
    </Palette>
  </Palettes>
</Catalog>
XML
}

# acad PRODUCT RELEASE KEY NAME: one AutoCAD release with its own catalog palette.
acad()
{
    local user=$root/users/$1/$2
    reg "$hkcu/autodesk/$1/$2" "CurVer=$3"
    reg "$hkcu/autodesk/$1/$2/$3" "RoamableRootFolder=$user"
    reg "$hkcu/autodesk/$1/$2/$3/profiles" "=default"
    reg "$hkcu/autodesk/$1/$2/$3/profiles/default/general" "ToolPalettePath=%RoamableRootFolder%/Support/ToolPalette"
    reg "$hklm/autodesk/$1/$2/$3" "ProductName=$4"
    atc "$4 own" | file "$user/Support/ToolPalette/AcTpCatalog.atc"
}

acad autocad r23.1 acad-3001:411 "AutoCAD 2020"
acad autocad r24.0 acad-4101:411 "AutoCAD 2021"
acad "autocad lt" r24.0 acadlt-4107:411 "AutoCAD LT 2021"
reg "$hkcu/autodesk/autocad" "CurVer=r24.0"
reg "$hkcu/autodesk/autocad lt" "CurVer=r24.0"

# brics VERSION LOCALE FULLVERSION: one BricsCAD version with its catalog and main CUI; the CUI
# file is named bare and lies in the second SRCHPATH folder.
brics()
{
    local key=$hkcu/bricsys/bricscad/$1/$2 user=$root/users/bricscad/$1
    reg "$hkcu/bricsys/bricscad/$1" "CURVER=$2"
    reg "$key" "FullVersion=$3"
    reg "$key/settings" "RoamableRootFolder=$user"
    reg "$key/profiles" "CurProfile=default"
    reg "$key/profiles/default/config" "SRCHPATH=$user/Support;$user/UserDataCache" \
        "ToolPalettePath=%RoamableRootFolder%/Support/ToolPalette" "CuiFile=default.cui"
    btc "$3 own" | file "$user/Support/ToolPalette/BcTpCatalog.btc"
    file "$user/UserDataCache/default.cui" <<XML
<?xml version="1.0" encoding="utf-8"?>
<CustSection>
  <Header>
    <CommonConfiguration>
      <CommonItems>
        <PartialMenuFile>$user/UserDataCache/other.cui</PartialMenuFile>
      </CommonItems>
    </CommonConfiguration>
    <WorkspaceRoot>
      <Workspace Name="Drafting">
        <WSRibbonRoot>
          <WSRibbonTabSourceReference MenuGroup="DEFAULT" TabId="rtHome" />
        </WSRibbonRoot>
      </Workspace>
      <Workspace Name="Modeling">
        <WSRibbonRoot />
      </Workspace>
    </WorkspaceRoot>
  </Header>
</CustSection>
XML
}

brics v20x64 20.0_ja_jp "BricsCAD V20.2.08 (x64)"
brics v21x64 21.0_ja_jp "BricsCAD V21.2.07 (x64)"
reg "$hkcu/bricsys/bricscad" "CURVER=v21x64"

# palette NAME TOOL ID: a shared palette file holding one tool.
palette()
{
    cat <<XML
<?xml version="1.0" encoding="utf-8"?>
<Palette>
  <ItemName>$1</ItemName>
  <Tools>
    <Tool>
      <Properties>
        <ItemName>$2</ItemName>
      </Properties>
    </Tool>
  </Tools>
  <PaletteUI>
    <ToolOrder>
      <Tool ID="$3" />
    </ToolOrder>
  </PaletteUI>
</Palette>
XML
}

# partial UID TEXT: a QUABETIA partial menu with one macro and its ribbon button.
partial()
{
    cat <<XML
<?xml version="1.0" encoding="utf-8"?>
<CustSection>
  <MenuGroup Name="QUABETIA">
    <MacroGroup Name="QuabeTia">
      <MenuMacro UID="$1">
        <Macro>
          <Name>$2</Name>
          <Command>^C^C$2</Command>
          <Image ID="$2" />
        </Macro>
      </MenuMacro>
    </MacroGroup>
    <MenuRoot>
      <RibbonRoot>
        <RibbonPanelSourceCollection>
          <RibbonPanelSource UID="rpQuabeTia" Text="QuabeTia">
            <RibbonRow>
              <RibbonCommandButton MenuMacroID="$1" Text="$2" />
            </RibbonRow>
          </RibbonPanelSource>
        </RibbonPanelSourceCollection>
        <RibbonTabSourceCollection>
          <RibbonTabSource UID="rtQuabeTia" Text="QuabeTia">
            <RibbonPanelSourceReference PanelId="rpQuabeTia" />
          </RibbonTabSource>
        </RibbonTabSourceCollection>
      </RibbonRoot>
    </MenuRoot>
  </MenuGroup>
</CustSection>
XML
}

shared="Palettes/マイクロアーツ_FF24AC0F-03F9-4C60-B95F-7AC2A104AB74.btc"
v21=$root/users/bricscad/v21x64
palette マイクロアーツ OtherTool other-id | file "$v21/Support/ToolPalette/$shared"
partial MM_Other OTHER | file "$v21/UserDataCache/QuabeTia.cui"

# The installer's payload: the folders and diff files that the program takes as arguments.
pay=$root/payload
for tree in Pal LtPal
do
    echo "$tree palette" | file "$pay/$tree/Palettes/フォーマット変換.atc"
    echo "$tree image" | file "$pay/$tree/Palettes/Images/convert.txt"
    atc フォーマット変換 | file "$pay/${tree}_diff.atc"
done
palette マイクロアーツ FormatConvert convert-id | file "$pay/BrxPal/$shared"
echo "BrxPal image" | file "$pay/BrxPal/Palettes/Images/convert.txt"
btc マイクロアーツ | file "$pay/BrxPal_diff.btc"
partial MM_FormatConvert FORMATCONVERT | file "$pay/Cui/diff.cui"
