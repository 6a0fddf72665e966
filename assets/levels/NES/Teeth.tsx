<tileset name="Teeth" tilewidth="32" tileheight="32" tilecount="2" columns="2">
<image source="Teeth.png" width="64" height="32"/>
<tile id="0"><properties><property name="Frames" value="2"/><property name="AnimSpeed" value="0.5"/><property name="Collision" value="false"/></properties></tile>
</tileset>
