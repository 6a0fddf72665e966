<tileset name="Platform" tilewidth="64" tileheight="32" tilecount="4" columns="4">
<image source="PlatformBreak.png" width="256" height="32"/>
<tile id="0"><properties><property name="Destruct" value="true"/><property name="Frames" value="4"/><property name="AnimSpeed" value="0.5"/><property name="Collision" value="false"/></properties></tile>
</tileset>
