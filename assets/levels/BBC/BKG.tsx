<tileset name="BKG" tilewidth="32" tileheight="32" tilecount="1" columns="1">
<image source="BKG_Tiles.png" width="32" height="32"/>
</tileset>
