<tileset name="Player" tilewidth="32" tileheight="32" tilecount="10" columns="2">
<image source="../../Entities/Player.png" width="64" height="160"/>
<tile id="0"><properties><property name="Collision" value="false"/></properties></tile>
</tileset>
