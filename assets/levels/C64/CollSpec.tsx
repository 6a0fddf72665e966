<tileset name="CollSpec" tilewidth="32" tileheight="32" tilecount="6" columns="6">
<image source="CollectibleSpecial.png" width="192" height="32"/>
<tile id="0"><properties><property name="Frames" value="6"/><property name="AnimSpeed" value="0.9"/><property name="Collision" value="false"/></properties></tile>
</tileset>
